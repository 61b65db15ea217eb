// Stand-in for the HUD of the game's HomeScreen, MapScreen and PvPScreen scenes (not written), objects that
// no controller references: the energy bar (PvEBar) where missions are played, the stamina bar (PvPBar)
// where fights are, the gem counter (HardCurrencyBar) on each, and on Home the sale thumbnail
// (SaleItemThumbnail, which routes its own tap) and the main menu (SlidingMenu, on HomeSceneController.SlidingMenu) with its
// "Inventory Button" and its "Mailbox Button", whose tap the scene sends to ShowMailboxPopup. Each bar's
// tk2dUIItem sends its tap to OnTap, so "PvEBar SimulateClick" taps the energy bar.
using System;
using UnityEngine;

namespace Player
{
    public static class Hud
    {
        public static void Build(string sceneName, Component controller)
        {
            if (sceneName == "HomeScreen" || sceneName == "MapScreen") Bar("PvEBar");
            if (sceneName == "HomeScreen" || sceneName == "PvPScreen") Bar("PvPBar");
            if (sceneName == "HomeScreen" || sceneName == "MapScreen" || sceneName == "PvPScreen") Bar("HardCurrencyBar");
            if (sceneName != "HomeScreen" || controller == null) return;
            Bar("SaleItemThumbnail");
            Menu(controller);
        }

        /// <summary>A scene object carrying the game class of that name and the tk2dUIItem its taps come through.</summary>
        private static tk2dUIItem Bar(string className)
        {
            Type type = SceneTable.GameType(className);
            var bar = EngineLoop.NewPlaceholder(className);
            if (type != null) EngineLoop.FillPlaceholders(bar.AddComponent(type));
            tk2dUIItem item = bar.AddComponent<tk2dUIItem>();
            item.SendMessageOnClickMethodName = "OnTap";
            return item;
        }

        private static void Menu(Component controller)
        {
            Type type = SceneTable.GameType("SlidingMenu");
            var holder = controller.GetType().GetField("SlidingMenu")?.GetValue(controller) as Transform;
            if (type == null || holder == null) return;
            Component menu = holder.gameObject.AddComponent(type);
            EngineLoop.FillPlaceholders(menu);
            var frame = (Component)type.GetField("InnerFrame").GetValue(menu);
            foreach (string name in new[] { "Inventory Button", "Mailbox Button" })
            {
                var button = EngineLoop.NewPlaceholder(name);
                button.transform.SetParent(frame.transform, false);
                tk2dUIItem item = button.AddComponent<tk2dUIItem>();
                if (name != "Mailbox Button") continue;
                item.sendMessageTarget = controller.gameObject;
                item.SendMessageOnClickMethodName = "ShowMailboxPopup";
            }
        }
    }
}
