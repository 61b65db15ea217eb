// Stand-in for the inspector wiring of the game's HomeScreen scene (not written): the options popup prefab
// that HomeSceneController holds has its three battle-speed buttons (1x, 2x, 4x), which OptionsPopup
// indexes by the speed tab.
using UnityEngine;

namespace Player
{
    public static class HomeScene
    {
        public static void Build(Component controller)
        {
            var prefab = controller.GetType().GetField("OptionsPopupPrefab")?.GetValue(controller) as GameObject;
            Component options = prefab != null ? prefab.GetComponent(SceneTable.GameType("OptionsPopup")) : null;
            if (options == null) return;
            var buttons = new tk2dUIItem[3];
            for (int i = 0; i < buttons.Length; i++)
            {
                var button = EngineLoop.NewPlaceholder("SpeedButton " + (i + 1));
                button.transform.SetParent(options.transform, false);
                buttons[i] = button.AddComponent<tk2dUIItem>();
            }
            options.GetType().GetField("BattleSpeedButtons").SetValue(options, buttons);
        }
    }
}
