// Stand-in for the content of the game's GuildWarScreen and GuildSiegeScreen scenes (not written). In both,
// the rankings popup's row prefab (its field GuildMemberEntryPrefab) is a LeaderboardEntryView row, and the
// deck select popup's AddDeckButtonPrefab is a plain button. The rumble's GuildWarInfoPopupPrefab is the
// event info popup (EventInfoPopup). In the siege scene: the guild's and the
// opponent's islands as the scene's inspector wires them into GuildSiegeSceneController.PlayerIslands and
// OpponentIslands. Each island ("PlayerIsland 1".., "OpponentIsland 1"..) carries its GuildSiegeIsland,
// the Animator it drives and the tk2dUIItem whose click the scene sends to OnIslandClick. Each guild's name
// and flag (PlayerGuildName/Flag, OppGuildName/Flag) sit on a panel of their own. The officers'
// SiegeIslandsSelectPopup prefab holds five chosen-island slots (SelectedIslands) and their empty looks, and
// its IslandPrefab is a pickable island button. The pick views show no battleground effect art.
using System;
using UnityEngine;

namespace Player
{
    public static class GuildScenes
    {
        private const int Islands = 3, ChosenSlots = 5;

        public static void BuildWar(Component controller)
        {
            WireRows(controller.GetType().GetField("GuildWarMatchRankingsPopupPrefab").GetValue(controller) as GameObject, "GuildWarMatchRankingsPopup");
            WireDecks(controller.GetType().GetField("DeckSelectPopupPrefab").GetValue(controller) as GameObject);
            controller.GetType().GetField("GuildWarInfoPopupPrefab").SetValue(controller, Resources.Load("Prefabs/Popups/EventInfoPopup") as GameObject);
        }

        public static void BuildSiege(Component controller)
        {
            WireRows(controller.GetType().GetField("GuildSiegeMatchRankingsPopupPrefab").GetValue(controller) as GameObject, "GuildSiegeMatchRankingsPopup");
            WireDecks(Resources.Load("Prefabs/Popups/DeckSelectPopup") as GameObject);
            AddIslands("PlayerIsland", "PlayerIslands", controller);
            AddIslands("OpponentIsland", "OpponentIslands", controller);
            GuildPanel(controller, "PlayerGuildName", "PlayerGuildFlag");
            GuildPanel(controller, "OppGuildName", "OppGuildFlag");

            Type popupType = SceneTable.GameType("SiegeIslandsSelectPopup"), viewType = SceneTable.GameType("GuildSiegeIslandSelectView");
            if (!(Resources.Load("Prefabs/Popups/SiegeIslandsSelectPopup", popupType) is Component popup) || viewType == null) return;
            // The prefab's parts wait, inactive through their holder, in the scene.
            var holder = new GameObject("SiegeIslandsSelectPopup parts");
            holder.SetActive(false);
            Array chosen = Array.CreateInstance(viewType, ChosenSlots);
            var empty = new GameObject[ChosenSlots];
            for (int i = 0; i < ChosenSlots; i++)
            {
                var slot = new GameObject("SelectedIsland " + (i + 1));
                slot.transform.SetParent(holder.transform, false);
                slot.AddComponent<tk2dUIItem>();
                chosen.SetValue(PickView(slot, viewType), i);
                empty[i] = new GameObject("EmptyIsland " + (i + 1));
                empty[i].transform.SetParent(holder.transform, false);
            }
            popupType.GetField("SelectedIslands").SetValue(popup, chosen);
            popupType.GetField("EmptyIslands").SetValue(popup, empty);

            var island = new GameObject("IslandPrefab");
            island.transform.SetParent(holder.transform, false);
            island.AddComponent<tk2dUILayout>();
            island.AddComponent<tk2dUIItem>();
            PickView(island, viewType);
            popupType.GetField("IslandPrefab").SetValue(popup, island);
        }

        private static void WireRows(GameObject prefab, string popupClass)
        {
            Type popupType = SceneTable.GameType(popupClass);
            Component popup = prefab != null ? prefab.GetComponent(popupType) : null;
            if (popup == null) return;
            GameObject row = Part("GuildMemberEntryPrefab");
            row.AddComponent<tk2dUILayout>();
            EngineLoop.FillPlaceholders(row.AddComponent(SceneTable.GameType("LeaderboardEntryView")));
            popupType.GetField("GuildMemberEntryPrefab").SetValue(popup, row);
        }

        private static void WireDecks(GameObject prefab)
        {
            Type popupType = SceneTable.GameType("DeckSelectPopup");
            Component popup = prefab != null ? prefab.GetComponent(popupType) : null;
            if (popup == null) return;
            GameObject button = Part("AddDeckButton");
            button.AddComponent<tk2dUILayout>();
            button.AddComponent<tk2dUIItem>();
            popupType.GetField("AddDeckButtonPrefab").SetValue(popup, button);
        }

        /// <summary>A prefab part, waiting (inactive through its holder) in the scene.</summary>
        private static GameObject Part(string name)
        {
            var holder = new GameObject(name + " holder");
            holder.SetActive(false);
            var part = new GameObject(name);
            part.transform.SetParent(holder.transform, false);
            return part;
        }

        private static Component PickView(GameObject on, Type viewType)
        {
            Component view = on.AddComponent(viewType);
            EngineLoop.FillPlaceholders(view);
            viewType.GetField("BGESprite").SetValue(view, null);
            viewType.GetField("BGEText").SetValue(view, null);
            return view;
        }

        /// <summary>A guild's name and flag, on a panel of their own that the screen shows and hides.</summary>
        private static void GuildPanel(Component controller, string nameField, string flagField)
        {
            var panel = new GameObject(nameField + " panel");
            panel.transform.SetParent(controller.transform, false);
            foreach (var part in new[] { Tuple.Create(nameField, typeof(TMPro.TextMeshPro)), Tuple.Create(flagField, typeof(tk2dSprite)) })
            {
                var partObject = new GameObject(part.Item1);
                partObject.transform.SetParent(panel.transform, false);
                controller.GetType().GetField(part.Item1).SetValue(controller, partObject.AddComponent(part.Item2));
            }
        }

        private static void AddIslands(string name, string field, Component controller)
        {
            Type islandType = SceneTable.GameType("GuildSiegeIsland");
            if (islandType == null) return;
            Array islands = Array.CreateInstance(islandType, Islands);
            for (int i = 0; i < Islands; i++)
            {
                var islandObject = EngineLoop.NewPlaceholder(name + " " + (i + 1));
                islandObject.transform.SetParent(controller.transform, false);
                islandObject.AddComponent<Animator>();
                islandObject.AddComponent<tk2dUIItem>().OnClickUIItem += item => controller.GetType().GetMethod("OnIslandClick").Invoke(controller, new object[] { item });
                Component island = islandObject.AddComponent(islandType);
                EngineLoop.FillPlaceholders(island);
                islands.SetValue(island, i);
            }
            controller.GetType().GetField(field).SetValue(controller, islands);
        }
    }
}
