using System.Collections.Generic;
using UnityEngine;
using LanviMex.Data;
using LanviMex.Utils;

/// <summary>
/// A column of the card archive, holding up to one card per slot. Card views come from the
/// archive's pool only while the column is on screen, so a long archive needs few views.
/// Undiscovered cards are shown face down.
/// </summary>
public class CardsColumn : MonoBehaviour
{
    public Transform[] Slots;

    private List<Card> _cards;
    private List<bool> _discovered;
    private GameObjectPool _pool;
    private List<GameObject> _shown = new List<GameObject>();

    /// <summary>
    /// A null card leaves its slot empty.
    /// </summary>
    public void Init(List<Card> cards, List<bool> discovered, GameObjectPool pool)
    {
        _cards = cards;
        _discovered = discovered;
        _pool = pool;
    }

    /// <summary>
    /// Called every frame while visible; the cards are fetched only the first time.
    /// </summary>
    public void Show()
    {
        if (_shown.Count > 0)
        {
            return;
        }

        for (int i = 0; i < _cards.Count && i < Slots.Length; i++)
        {
            if (_cards[i] == null)
            {
                continue;
            }

            GameObject card = _pool.Get();
            card.transform.SetParent(Slots[i], false);
            card.transform.localPosition = Vector3.zero;
            card.transform.localScale = Vector3.one;
            card.SetLayer(gameObject.layer, true);

            CardViewFull view = card.GetComponent<CardViewFull>();
            view.initialize(_cards[i], 1);
            if (!_discovered[i])
            {
                view.showCardBack();
            }
            _shown.Add(card);
        }
    }

    public void Hide()
    {
        foreach (GameObject card in _shown)
        {
            _pool.Put(card);
        }
        _shown.Clear();
    }
}
