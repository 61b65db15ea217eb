/*
 * Shows a combo recipe: two ingredient cards and the result card. Each card view is created once
 * from its prefab proxy and re-initialised on later Init calls. Ingredients are enabled only if
 * owned. The result card shows the real result card or calculated preview stats, with the message
 * and banner chosen by priority.
 */
using LanviMex.Data;
using LanviMex.Utils;
using TMPro;
using UnityEngine;

public class ComboRecipePopup : Popup
{
    public PrefabProxy CardProxy1;
    public PrefabProxy CardProxy2;
    public PrefabProxy CardProxy3;
    public TextMeshPro Message;

    public CardViewFull Card1 { get; private set; }

    public CardViewFull Card2 { get; private set; }

    public CardViewFull Card3 { get; private set; }

    public ComboRecipePopup Init(Combo combo, bool card1InInventory, bool card2InInventory, bool comboResearched, bool isPreview = false)
    {
        base.Init();

        // Lazy load: a reused popup keeps its existing views instead of loading them again.
        if (Card1 == null)
        {
            Card1 = CardProxy1.LoadPrefab().GetComponent<CardViewFull>();
        }

        if (Card2 == null)
        {
            Card2 = CardProxy2.LoadPrefab().GetComponent<CardViewFull>();
        }

        if (Card3 == null)
        {
            Card3 = CardProxy3.LoadPrefab().GetComponent<CardViewFull>();
        }

        Card1.initialize(Managers.Card.GetCardByID(combo.comboCard1ID));
        if (card1InInventory)
        {
            Card1.enable();
        }
        else
        {
            Card1.disable();
        }

        Card2.initialize(Managers.Card.GetCardByID(combo.comboCard2ID));
        if (card2InInventory)
        {
            Card2.enable();
        }
        else
        {
            Card2.disable();
        }

        // A researched combo shows the real result card in offScreen status; otherwise the stats
        // come from CalculatePreviewComboStats.
        if (comboResearched)
        {
            Card3.initialize(Managers.Combo.GetComboResultCard(combo), CardView.CardStatus.offScreen);
        }
        else
        {
            Card3.initialize(Managers.Combo.CalculatePreviewComboStats(combo));
        }

        // Priority is preview, then researched, then both owned, else not owned. Example: a
        // researched combo opened with isPreview true gets the preview message and no banner.
        if (isPreview)
        {
            Message.text = LocalizationUtil.LocalizeMessage("Combo Available with This Card!", "Combo Preview Message");
            Card3.banner = CardView.Banner.none;
            Card3.enable();
        }
        else if (comboResearched)
        {
            Message.text = LocalizationUtil.LocalizeMessage("Combo Researched!", "Combo Discovered Message");
            Card3.banner = CardView.Banner.checkmark;
            Card3.enable();
        }
        else if (card1InInventory && card2InInventory)
        {
            Message.text = LocalizationUtil.LocalizeMessage("Combo Ready to Research!", "Combo Ready to Research Message");
            Card3.banner = CardView.Banner.needsResearch;
            Card3.enable();
        }
        else
        {
            Message.text = LocalizationUtil.LocalizeMessage("Recipe Cards Not Owned", "Combo Cards Not Owned Message");
            Card3.banner = CardView.Banner.none;
            Card3.disable();
        }


        return this;
    }
}
