/*
 * Shows a battleground effect's icon and description, plus the cards it affects, in a two-row
 * horizontal scroller that reuses a pool of twelve card views. Init fills the icon and text, shows
 * the loading object in place of the scroller and sets the content length. OnAfterShow then
 * reveals the scroller and places the visible cards. Tapping a card opens a card info popup that
 * is created once and kept across hides, and it is destroyed when this popup hides.
 */
using LanviMex.Data;
using LanviMex.Utils;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class BGEAffectedCardsPopup : Popup
{
    /// <summary>
    /// Each column of two cards is CARD_SPACING wide; the offset adds padding to the total content
    /// length.
    /// </summary>
    private const float CARD_SPACING = 2.1f;
    private const float CARD_SPACING_OFFSET = 0.3f;
    private const float col_offset = 1.2f;

    [Header("References")]
    [SerializeField]
    private GameObject Loading;
    [SerializeField]
    private tk2dUIScrollableArea CardScroller;
    [SerializeField]
    private tk2dSprite BGEIcon;
    [SerializeField]
    private TextMeshPro DescriptionLabel;

    [Header("Prefabs")]
    [SerializeField]
    private GameObject CardPrefab;
    [SerializeField]
    private GameObject CardInfoPopupPrefab;

    private List<int> cardIds;
    private List<CardViewFull> cardViews;

    private ServiceCombatBattlegroundEffectData model;

    private CardInfoPopup _InfoPopup;
    /// <summary>
    /// The popup is created on first access and flagged DontDestroyOnHide, so repeated card taps
    /// reuse one instance.
    /// </summary>
    public CardInfoPopup InfoPopup {
        get {
            if (_InfoPopup == null) {
                _InfoPopup = Managers.Popup.Load<CardInfoPopup> (CardInfoPopupPrefab);
                _InfoPopup.ShowUpgrade = false;
                _InfoPopup.DontDestroyOnHide = true;
            }
            return _InfoPopup;
        }
        private set {
            _InfoPopup = value;
        }
    }

    public BGEAffectedCardsPopup Init(ServiceCombatBattlegroundEffectData bge)
    {
        base.Init();
        model = bge;
        Managers.Sprite.LoadSprite<tk2dSprite>(BGEIcon, model.Asset.assetName, model.Asset.assetBundleID);
        DescriptionLabel.text = LocalizationUtil.LocalizeUI (model.Description);

        Loading.SetActive(true);
        CardScroller.gameObject.SetActive(false);

        LoadCardScroller(model.AffectedCards);
        return this;
    }

    void LoadCardScroller(List<int> cardIDs) {
        cardIds = cardIDs;

        // The pool is built only once per instance; later Init calls just swap the id list and
        // resize the content.
        if (cardViews == null) {
            cardViews = new List<CardViewFull> ();
            for (int i = 0; i < 12; i++) {
                CardViewFull cardView = Instantiate (CardPrefab).GetComponent<CardViewFull> ();
                ScreenUtil.SetLayer (cardView.gameObject, gameObject.layer);
                cardView.transform.SetParent (CardScroller.contentContainer.transform, false);
                cardView.transform.localScale = 0.5f * Vector3.one;
                cardView.GetComponent<tk2dUIItem> ().OnClickUIItem += OnCardClick;
                cardViews.Add (cardView);
            }
        }

        // Two cards share a column, so the length is ceil(count/2) columns: 5 cards give 3 * 2.1 +
        // 0.3 = 6.6.
        CardScroller.ContentLength = (Mathf.CeilToInt(cardIds.Count / 2f) * CARD_SPACING + CARD_SPACING_OFFSET);
    }

    private void OnCardClick(tk2dUIItem item)
    {
        CardViewFull card = item.GetComponent<CardViewFull>();
        // Level 1 matches the level the views were initialized with.
        ServiceCardData cardData = new ServiceCardData(card.cardID, 1);

        InfoPopup.Init(cardData, card).Show();
    }

    public override void OnAfterShow() {
        base.OnAfterShow ();

        Loading.SetActive (false);
        CardScroller.gameObject.SetActive (true);
        OnScrollCardScroller ();
    }

    public override void OnHide ()
    {
        // This explicit destroy is needed because DontDestroyOnHide otherwise keeps the info popup
        // alive.
        if (_InfoPopup != null) {
            Destroy (_InfoPopup.gameObject);
        }
        base.OnHide ();
    }

    private void OnScrollCardScroller() {
        float spacing = CARD_SPACING;
        // Turns the content's leftward scroll offset into a column index shifted back 1.5 columns;
        // at x = 0 this is floor(-3.15 / 2.1) = -2.
        int index = Mathf.FloorToInt ((-CardScroller.contentContainer.transform.localPosition.x - spacing * 1.5f) / spacing);

        int numSets = cardViews.Count / 2;
        for (int i = 0; i < cardViews.Count; ++i) {
            int row = index + numSets - i / 2;
            // Each pair of pool slots covers one column. Traced at index -2 with numSets 6: slot 0
            // gives row 4, 4 - 4 % 6 = 0, so card 0; slot 10 gives row -1, and -1 - (-1) = 0, so
            // card 10. The twelve slots therefore start on cards 0 to 11.
            int cardIndex = (row - row % numSets) * 2 + i;

            if (cardIndex >= 0 && cardIndex < cardIds.Count) {
                cardViews [i].gameObject.SetActive (true);

                Card card = Managers.Card.GetCardByID (cardIds [cardIndex]);
                // A view is moved and rebuilt only when its slot now holds a different card. Its x
                // is 1.2 + column * 2.1; even indices go in the top row (y 1.5) and odd ones in
                // the bottom row (y -1.5).
                if (cardViews [i].cardID != cardIds [cardIndex]) {
                    cardViews [i].transform.localPosition = new Vector3 ((col_offset + cardIndex / 2 * spacing), (cardIndex % 2 == 0 ? 1.5f : -1.5f), 0.0f);
                    cardViews [i].initialize (card, 1, card.IsCombo, card.IsCombo);
                    cardViews [i].ShowTraits ();
                }
            } else {
                cardViews [i].gameObject.SetActive (false);
            }
        }
    }
}
