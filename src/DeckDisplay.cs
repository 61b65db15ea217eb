using UnityEngine;

/// <summary>
/// A combatant's draw pile on the board: a stack of card backs in the leader's faction style that
/// drops in when the battle opens and sends a card off for each card drawn.
/// </summary>
public class DeckDisplay : MonoBehaviour
{
    public Transform Deck;
    public tk2dSprite[] StackCards;
    public tk2dSprite DrawnCard;

    /// <summary>
    /// How far a drawn card flies, for the player; the opponent's cards fly the other way.
    /// </summary>
    public Vector3 DrawOffset = new Vector3(0f, 2f, 0f);
    public float DropHeight = 10f;

    private Vector3 _deckPosition;
    private int _count;

    /// <summary>
    /// Places the stack above its spot, ready for DeckDropInTween. unitTypeID picks the card back.
    /// </summary>
    public void Initialize(int deckSize, int unitTypeID)
    {
        _count = deckSize;

        LanviMex.Data.UnitType unitType = Managers.Card.GetUnitTypeByID(unitTypeID);
        if (unitType != null && !string.IsNullOrEmpty(unitType.CardBackAsset))
        {
            foreach (tk2dSprite back in StackCards)
            {
                back.SetSprite(unitType.CardBackAsset);
            }
            DrawnCard.SetSprite(unitType.CardBackAsset);
        }

        _deckPosition = Deck.localPosition;
        Deck.localPosition = _deckPosition + new Vector3(0f, DropHeight, 0f);
        DrawnCard.gameObject.SetActive(false);
        updateStack();
    }

    public GoTweenChain DeckDropInTween()
    {
        GoTweenChain drop = new GoTweenChain();
        drop.autoRemoveOnComplete = true;
        drop.append(new GoTween(Deck, 0.3f, new GoTweenConfig().localPosition(_deckPosition).setEaseType(GoEaseType.QuadIn)));
        drop.append(new GoTween(Deck, 0.1f, new GoTweenConfig().scale(new Vector3(1.1f, 0.9f, 1f)).setEaseType(GoEaseType.QuadOut)));
        drop.append(new GoTween(Deck, 0.1f, new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadIn)));
        return drop;
    }

    /// <summary>
    /// One card after another leaves the top of the stack, which shrinks as it goes. The caller
    /// plays the tween.
    /// </summary>
    public GoTweenChain DrawCardsTween(int numCards, bool isOpponent)
    {
        GoTweenChain draw = new GoTweenChain();
        draw.autoRemoveOnComplete = true;
        Vector3 offset = isOpponent ? DrawOffset * -1f : DrawOffset;

        for (int i = 0; i < numCards; i++)
        {
            draw.append(new GoTween(DrawnCard.transform, 0.15f, new GoTweenConfig().localPosition(offset, true).setEaseType(GoEaseType.QuadOut).onBegin(a => {
                DrawnCard.transform.localPosition = Deck.localPosition;
                DrawnCard.gameObject.SetActive(true);
                _count = Mathf.Max(_count - 1, 0);
                updateStack();
            }).onComplete(a => {
                DrawnCard.gameObject.SetActive(false);
            })));
        }
        return draw;
    }

    /// <summary>
    /// The stack shows one back per card left, up to the backs it has.
    /// </summary>
    private void updateStack()
    {
        for (int i = 0; i < StackCards.Length; i++)
        {
            StackCards[i].gameObject.SetActive(i < _count);
        }
    }
}
