using UnityEngine;

/// <summary>
/// While a card is dragged over a card it combos with, shows the combo's result card between the
/// two, attached to the dragged card.
/// </summary>
public class ComboThumbnail : MonoBehaviour
{
    public CardViewFull Card;

    private Transform _home;
    private bool _homeKnown;
    private int _shownCardID;

    /// <summary>
    /// Called on every drag move; the card is rebuilt only when the result changes.
    /// </summary>
    public void SetCard(ServiceComboCardData result, CardViewFull pickedCard, Transform activeCard)
    {
        // The place in the board it returns to when hidden, taken before the first move.
        if (!_homeKnown)
        {
            _home = transform.parent;
            _homeKnown = true;
        }
        transform.SetParent(activeCard, false);
        // Halfway to the other card, in front of both. The inverse scale keeps the thumbnail at
        // its own size whatever the dragged card's scale.
        Vector3 other = activeCard.InverseTransformPoint(pickedCard.transform.position);
        transform.localPosition = new Vector3(other.x * 0.5f, other.y * 0.5f, -1f);
        transform.localScale = new Vector3(1f / activeCard.localScale.x, 1f / activeCard.localScale.y, 1f / activeCard.localScale.z);

        if (!gameObject.activeSelf || _shownCardID != result.CardID)
        {
            _shownCardID = result.CardID;
            Card.initialize(result, CardView.CardStatus.ui);
            gameObject.SetActive(true);
        }
    }

    public void HideCard()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }
        gameObject.SetActive(false);
        transform.SetParent(_home, false);
        _shownCardID = 0;
    }
}
