// Stand-in for the content of the game's EditDeckScreen scene and its popups' prefabs (not written), as
// their inspectors wire them:
// - the auto-deck toggle sends its taps to the controller's OnAutoOptimizeToggle, the swap-deck button
//   (SwapDeckButton) its taps to SwapDeck;
// - the deck, library and mythics scrollers offer upgrades from their card info popup (the recycle
//   bin's does not);
// - the card scrollers lie on the screen as the scene places them (LayScroller): the deck and the recycle
//   bin on the upper half, the library and the mythics on the lower, each eight cards wide;
// - the card archive's columns (CardsColumnPrefab: a layout a card wide and two high, with a card slot in
//   each half, as Resources/Prefabs/Popups/CardArchivePopup.json declares) line up across its scrollers'
//   containers (horizontal sizers), which start at the left of the visible area, a screen's width of the
//   popup; its card info popup (that file too) stacks over it, as the archive destroys it when hidden;
// - the upper tabs (buttons "Deck" and "Recycle") and the lower tabs ("Inventory" and "Mythics"): a tap on
//   a tab selects it and sends the controller OnUpperTabChange or OnLowerTabChange;
// - the deck picker's add-deck button prefab: a layout with a button and no DeckEntry (DeckSelectPopup
//   tells the deck entries from it that way), so a plain object rather than a blank placeholder, which
//   would make a DeckEntry when asked for one; its taps go to the popup's OnAddDeck;
// - the craft popup stacks over the card info popup its card flies out of (it crafts once shown, so
//   being displaced and shown again would craft twice); its rarity effects, one slot a rarity (0 to
//   5), are left empty: the effects are art.
using System;
using System.Reflection;
using UnityEngine;

namespace Player
{
    public static class EditDeckScene
    {
        public static void Build(Component controller)
        {
            foreach (string scroller in new[] { "DeckScroller", "RecycleScroller" })
                LayScroller(controller.GetType().GetField(scroller).GetValue(controller) as Component, controller.transform, new Vector3(0f, 2.2f, 0f));
            foreach (string scroller in new[] { "LibraryScroller", "MythicsScroller" })
                LayScroller(controller.GetType().GetField(scroller).GetValue(controller) as Component, controller.transform, new Vector3(0f, -2.6f, 0f));
            Tabs(controller, "UpperTabs", "OnUpperTabChange", "Deck", "Recycle");
            Tabs(controller, "LowerTabs", "OnLowerTabChange", "Inventory", "Mythics");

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

            var swap = (tk2dUIItem)controller.GetType().GetField("SwapDeckButton").GetValue(controller);
            swap.sendMessageTarget = controller.gameObject;
            swap.SendMessageOnClickMethodName = "SwapDeck";

            AddDeckButton(Resources.Load("Prefabs/Popups/DeckSelectPopup") as GameObject);
        }

        /// <summary>
        /// The deck picker's add-deck button prefab, made once: a part of the popup's prefab (under a holder saved
        /// inactive, so that its copies show) whose taps go to the popup's OnAddDeck.
        /// </summary>
        public static void AddDeckButton(GameObject prefab)
        {
            Type popupType = SceneTable.GameType("DeckSelectPopup");
            Component popup = prefab != null ? prefab.GetComponent(popupType) : null;
            if (popup == null || (popupType.GetField("AddDeckButtonPrefab").GetValue(popup) as GameObject)?.transform.parent?.parent == prefab.transform) return;
            var holder = new GameObject("AddDeckButton holder");
            holder.SetActive(false);
            holder.transform.SetParent(prefab.transform, false);
            var button = new GameObject("AddDeckButton");
            button.transform.SetParent(holder.transform, false);
            button.AddComponent<tk2dUILayout>();
            tk2dUIItem item = button.AddComponent<tk2dUIItem>();
            item.sendMessageTarget = prefab;
            item.SendMessageOnClickMethodName = "OnAddDeck";
            popupType.GetField("AddDeckButtonPrefab").SetValue(popup, button);
        }

        /// <summary>Gives the controller's tab group its buttons, each tapped through its tk2dUIItem; a tap that selects another sends the message.</summary>
        private static void Tabs(Component controller, string field, string message, params string[] names)
        {
            var group = (tk2dUIToggleButtonGroup)controller.GetType().GetField(field).GetValue(controller);
            var buttons = new tk2dUIToggleButton[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                GameObject button = EngineLoop.NewPlaceholder(names[i]);
                button.transform.SetParent(group.transform, false);
                button.AddComponent<tk2dUIItem>();
                buttons[i] = button.AddComponent<tk2dUIToggleButton>();
            }
            group.AddNewToggleButtons(buttons);
            group.sendMessageTarget = controller.gameObject;
            group.SendMessageOnChangeMethodName = message;
        }

        /// <summary>The card archive popup's visible area, its horizontal containers and its column's card slots.</summary>
        public static void LayArchive(GameObject prefab)
        {
            Type archiveType = SceneTable.GameType("CardArchivePopup"), columnType = SceneTable.GameType("CardsColumn");
            Component archive = prefab != null ? prefab.GetComponent(archiveType) : null;
            if (archive == null) return;
            Vector3 card = CardSize * 0.5f;
            ((BoxCollider)archiveType.GetField("ScrollerVisibleArea").GetValue(archive)).size = new Vector3(16.5f, 2 * card.y + 0.4f, 0f);
            foreach (string sizer in new[] { "CardsContainer", "CombosContainer" })
            {
                var container = (tk2dUILayoutContainerSizer)archiveType.GetField(sizer).GetValue(archive);
                typeof(tk2dUILayoutContainerSizer).GetField("horizontal", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(container, true);
                container.transform.localPosition = new Vector3(-8.25f, card.y + 0.2f, 0f);
            }
            foreach (string scroller in new[] { "CardsScroller", "CombosScroller" })
                ((tk2dUIScrollableArea)archiveType.GetField(scroller).GetValue(archive)).VisibleAreaLength = 16.5f;

            // Its two slots (Resources/Prefabs/Popups/CardArchivePopup.json) one above the other.
            var column = (GameObject)archiveType.GetField("CardsColumnPrefab").GetValue(archive);
            var slots = (Transform[])columnType.GetField("Slots").GetValue(column.GetComponent(columnType));
            for (int i = 0; i < slots.Length; i++)
                slots[i].localPosition = new Vector3(card.x / 2f + 0.05f, -card.y / 2f - 0.05f - i * (card.y + 0.1f), 0f);
        }

        /// <summary>Cards of a scroller: a 4 by 6 collider, which the scroller shows at half size.</summary>
        public static readonly Vector3 CardSize = new Vector3(4f, 6f, 0f);

        /// <summary>
        /// A card scroller (CardScrollerViewNew) as a scene or prefab lays it out before its Awake: under the
        /// parent, centred at the local position, eight cards wide (each shown 1.03 times its half-size width,
        /// the scroller's spacing) and a card high, with a collider of that size (the touch and drop area), its
        /// card prefab with the card's collider.
        /// </summary>
        public static void LayScroller(Component scroller, Transform parent, Vector3 position)
        {
            if (scroller == null) return;
            RectTransform rect = scroller.gameObject.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(8 * CardSize.x * 0.5f * 1.03f, CardSize.y * 0.5f + 0.2f);
            scroller.gameObject.GetComponent<BoxCollider>().size = new Vector3(rect.sizeDelta.x, rect.sizeDelta.y, 0f);
            rect.SetParent(parent, false);
            rect.localPosition = position;
            var prefab = scroller.GetType().GetField("CardPrefab").GetValue(scroller) as GameObject;
            if (prefab != null && prefab.GetComponent<BoxCollider>() is BoxCollider collider) collider.size = CardSize;
        }
    }
}
