// Stand-in for the content of the game's ResearchScreen scene (not written): the row of research pods
// as the scene's inspector wires them into ResearchSceneController.ResearchSlots. Pods are named
// "ResearchSlot 1".."ResearchSlot 3" with Index 1..3, so a pod is touched as
// "ResearchSlot 1 OnClickHandler"; the mastery pod is the controller's "MasterySlot" field. The
// progress popups' ItemPrefab (a speed-up item button, a part of each popup's prefab) carries the two
// ItemViews those popups read, and its taps ("tap ItemPrefab(Clone)") go to the popup's OnBoostTap;
// the complete popup's RarityPrefabs has a slot for each rarity, with no effect art (null). The research
// and mastery popups hold their card slots on the top panel and their card scroller (LibraryNew) on the
// bottom one, as the popups' pop-in moves them; the research popup's scroller is named "LibraryScroller"
// (its tutorial finds "LibraryScroller Card 0" under it), so a card is dragged as
// "drag LibraryScroller Card 0 > CardSlot1", and the mastery one's as "drag LibraryNew Card 0 > CardSlot".
using System;
using UnityEngine;

namespace Player
{
    public static class ResearchScene
    {
        private const int Pods = 3;

        /// <summary>Fills ResearchSceneController.ResearchSlots with pods numbered from 1.</summary>
        public static void Build(Component controller)
        {
            Type slotType = SceneTable.GameType("ResearchSlot");
            if (slotType == null) return;
            Array slots = Array.CreateInstance(slotType, Pods);
            for (int i = 0; i < Pods; i++)
            {
                var slotObject = EngineLoop.NewPlaceholder("ResearchSlot " + (i + 1));
                slotObject.transform.SetParent(controller.transform, false);
                Component slot = slotObject.AddComponent(slotType);
                slotType.GetField("Index").SetValue(slot, i + 1);
                EngineLoop.FillPlaceholders(slot);
                slots.SetValue(slot, i);
            }
            controller.GetType().GetField("ResearchSlots").SetValue(controller, slots);

            foreach (string popup in new[] { "ResearchProgressPopup", "MasteryProgressPopup" })
            {
                var prefab = (GameObject)controller.GetType().GetField(popup + "Prefab").GetValue(controller);
                Type popupType = SceneTable.GameType(popup);
                if (prefab != null && popupType != null) popupType.GetField("ItemPrefab").SetValue(prefab.GetComponent(popupType), ItemButton(prefab));
            }

            LayPopup((GameObject)controller.GetType().GetField("ResearchPopupPrefab").GetValue(controller), "ResearchPopup", "CardSlot1", "CardSlot2");
            LayPopup((GameObject)controller.GetType().GetField("MasteryPopupPrefab").GetValue(controller), "MasteryPopup", "CardSlot");

            var complete = (GameObject)controller.GetType().GetField("ResearchCompletePopupPrefab").GetValue(controller);
            Type completeType = SceneTable.GameType("ResearchCompletePopup");
            if (complete != null && completeType != null) completeType.GetField("RarityPrefabs").SetValue(complete.GetComponent(completeType), new GameObject[Rarities]);
        }

        /// <summary>The popup's slots side by side on its top panel, a card's size each, and its scroller on the bottom panel.</summary>
        private static void LayPopup(GameObject prefab, string popupClass, params string[] slots)
        {
            Type popupType = SceneTable.GameType(popupClass);
            Component popup = prefab != null && popupType != null ? prefab.GetComponent(popupType) : null;
            if (popup == null) return;
            var top = (Transform)popupType.GetField("TopPanel").GetValue(popup);
            for (int i = 0; i < slots.Length; i++)
            {
                var slot = (GameObject)popupType.GetField(slots[i]).GetValue(popup);
                slot.transform.SetParent(top, false);
                slot.transform.localPosition = new Vector3((i - (slots.Length - 1) / 2f) * 4f, 1.8f, 0f);
                slot.GetComponent<BoxCollider>().size = EditDeckScene.CardSize * 0.55f;
            }
            var library = (Component)popupType.GetField("LibraryNew").GetValue(popup);
            if (popupClass == "ResearchPopup") library.gameObject.name = "LibraryScroller";
            EditDeckScene.LayScroller(library, (Transform)popupType.GetField("BottomPanel").GetValue(popup), new Vector3(0f, -2.6f, 0f));
        }

        private const int Rarities = 7;

        /// <summary>An item button, a part of the popup's prefab saved inactive, with its two ItemViews; its taps go to the popup's OnBoostTap.</summary>
        private static GameObject ItemButton(GameObject popup)
        {
            Type itemView = SceneTable.GameType("ItemView");
            GameObject button = EngineLoop.NewPlaceholder("ItemPrefab");
            button.SetActive(false);
            button.transform.SetParent(popup.transform, false);
            for (int i = 0; i < 2; i++) EngineLoop.FillPlaceholders(button.AddComponent(itemView));
            tk2dUIItem item = button.AddComponent<tk2dUIItem>();
            item.sendMessageTarget = popup;
            item.SendMessageOnClickMethodName = "OnBoostTap";
            return button;
        }
    }
}
