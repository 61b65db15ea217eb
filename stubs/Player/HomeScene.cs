// Stand-in for the inspector wiring of the game's HomeScreen scene (not written): the options popup prefab
// that HomeSceneController holds has its three battle-speed buttons (1x, 2x, 4x), which OptionsPopup
// indexes by the speed tab, and its language buttons, a toggle group whose buttons are named after languages.
using UnityEngine;

namespace Player
{
    public static class HomeScene
    {
        /// <summary>The language tab's buttons, named after I2 languages; the last has no texts yet.</summary>
        private static readonly string[] Languages = { "English", "French", "Japanese" };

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
            var toggles = new tk2dUIToggleButton[Languages.Length];
            var items = new tk2dUIItem[Languages.Length];
            var group = EngineLoop.NewPlaceholder("LanguageGroup");
            group.transform.SetParent(options.transform, false);
            for (int i = 0; i < Languages.Length; i++)
            {
                var button = EngineLoop.NewPlaceholder(Languages[i]);
                button.transform.SetParent(group.transform, false);
                toggles[i] = button.AddComponent<tk2dUIToggleButton>();
                toggles[i].offStateGO = EngineLoop.NewPlaceholder("Off");
                toggles[i].offStateGO.transform.SetParent(button.transform, false);
                items[i] = button.AddComponent<tk2dUIItem>();
            }
            var languageGroup = group.AddComponent<tk2dUIToggleButtonGroup>();
            languageGroup.AddNewToggleButtons(toggles);
            options.GetType().GetField("LanguageGroup").SetValue(options, languageGroup);
            options.GetType().GetField("LanguageButtons").SetValue(options, items);
        }
    }
}
