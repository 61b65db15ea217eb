/*
 * Shows one prize card, built from its ID inside CardContainer, with an optional title and message
 * that replace the prefab's text only when they are given.
 */
using UnityEngine;
using TMPro;
using LanviMex.Utils;

public class PrizeCardPopup : Popup
{
    public Transform CardContainer;
    public TextMeshPro TitleText;
    public TextMeshPro MessageText;

    public PrizeCardPopup Init(int cardID, string title = null, string message = null)
    {
        base.Init();

        GameObject card = CardViewFull.instantiateCard(cardID, 1);
        ScreenUtil.SetLayer(card, gameObject.layer, true);
        card.transform.SetParent(CardContainer, false);
        if (title != null)
        {
            TitleText.text = title;
        }

        if (message != null)
        {
            MessageText.text = message;
        }

        // The card is parented without keeping its world position, then set to the container's
        // local origin.
        card.transform.localPosition = Vector3.zero;

        return this;
    }
}
