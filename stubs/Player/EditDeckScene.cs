// Stand-in for the content of the game's EditDeckScreen scene and its popups' prefabs (not written), as
// their inspectors wire them:
// - the auto-deck toggle sends its taps to the controller's OnAutoOptimizeToggle;
// - the deck, library and mythics scrollers offer upgrades from their card info popup (the recycle
//   bin's does not);
// - the deck picker's add-deck button prefab: a layout with a button and no DeckEntry (DeckSelectPopup
//   tells the deck entries from it that way), so a plain object rather than a blank placeholder, which
//   would make a DeckEntry when asked for one;
// - the craft popup stacks over the card info popup its card flies out of (it crafts once shown, so
//   being displaced and shown again would craft twice); its rarity effects, one slot a rarity (0 to
//   5), are left empty: the effects are art.
using System;
using UnityEngine;

namespace Player
{
    public static class EditDeckScene
    {
        public static void Build(Component controller)
        {
            foreach (string scroller in new[] { "DeckScroller", "LibraryScroller", "MythicsScroller" })
            {
                object view = controller.GetType().GetField(scroller).GetValue(controller);
                view?.GetType().GetField("ShowUpgrade").SetValue(view, true);
            }

            var autoDeck = (tk2dUIToggleButton)controller.GetType().GetField("AutoDeckButton").GetValue(controller);
            autoDeck.sendMessageTarget = controller.gameObject;
            autoDeck.SendMessageOnToggleMethodName = "OnAutoOptimizeToggle";

            Type craftType = SceneTable.GameType("CraftCardPopup");
            if (Resources.Load("Prefabs/Popups/CraftCardPopup", craftType) is Component craft)
            {
                craftType.GetField("CardRarityPrefabs").SetValue(craft, new GameObject[6]);
                craftType.GetField("Stackable").SetValue(craft, true);
            }

            Type popupType = SceneTable.GameType("DeckSelectPopup");
            Component popup = Resources.Load("Prefabs/Popups/DeckSelectPopup", popupType) as Component;
            if (popup == null) return;
            var button = new GameObject("AddDeckButton");
            button.AddComponent<tk2dUILayout>();
            button.AddComponent<tk2dUIItem>();
            button.SetActive(false);
            popupType.GetField("AddDeckButtonPrefab").SetValue(popup, button);
        }
    }
}
