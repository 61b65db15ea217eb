// Stand-in for the content of the game's GuildWarScreen and GuildSiegeScreen scenes (not written). In both,
// the rankings popup's row prefab (its field GuildMemberEntryPrefab) is a LeaderboardEntryView row, and the
// deck select popup's AddDeckButtonPrefab is EditDeck's add-deck button. The rumble's GuildWarInfoPopupPrefab
// is the event info popup (EventInfoPopup). In the siege scene: the guild's and the
// opponent's islands as the scene's inspector wires them into GuildSiegeSceneController.PlayerIslands and
// OpponentIslands, five a side under the side's PlayerIslandsContainer or OpponentIslandsContainer. Each
// island ("PlayerIsland 1".., "OpponentIsland 1"..) carries its GuildSiegeIsland,
// the Animator it drives and the tk2dUIItem whose click (with the item) the scene sends to OnIslandClick.
// Each guild's name and flag (PlayerGuildName/Flag, OppGuildName/Flag) sit on a panel of their own. The
// officers' SiegeIslandsSelectPopup prefab holds five chosen-island slots (SelectedIslands "SelectedIsland
// 1".., whose taps go to OnSelectedIslandClick) and their empty looks, and its IslandPrefab is the island
// list's first pickable island ("Island"; the copies are "Island(Clone)"), whose taps go to OnIslandClick.
// The pick views show no battleground effect art.
using System;
using UnityEngine;

namespace Player
{
    public static class GuildScenes
    {
        private const int Islands = 5, ChosenSlots = 5;

        public static void BuildWar(Component controller)
        {
            WireRows(controller.GetType().GetField("GuildWarMatchRankingsPopupPrefab").GetValue(controller) as GameObject, "GuildWarMatchRankingsPopup");
            EditDeckScene.AddDeckButton(controller.GetType().GetField("DeckSelectPopupPrefab").GetValue(controller) as GameObject);
            controller.GetType().GetField("GuildWarInfoPopupPrefab").SetValue(controller, Resources.Load("Prefabs/Popups/EventInfoPopup") as GameObject);
        }

        public static void BuildSiege(Component controller)
        {
            WireRows(controller.GetType().GetField("GuildSiegeMatchRankingsPopupPrefab").GetValue(controller) as GameObject, "GuildSiegeMatchRankingsPopup");
            EditDeckScene.AddDeckButton(Resources.Load("Prefabs/Popups/DeckSelectPopup") as GameObject);
            AddIslands("PlayerIsland", "PlayerIslands", "PlayerIslandsContainer", controller);
            AddIslands("OpponentIsland", "OpponentIslands", "OpponentIslandsContainer", controller);
            GuildPanel(controller, "PlayerGuildName", "PlayerGuildFlag");
            GuildPanel(controller, "OppGuildName", "OppGuildFlag");

            Type popupType = SceneTable.GameType("SiegeIslandsSelectPopup"), viewType = SceneTable.GameType("GuildSiegeIslandSelectView");
            if (!(Resources.Load("Prefabs/Popups/SiegeIslandsSelectPopup", popupType) is Component popup) || viewType == null) return;
            if (((Array)popupType.GetField("SelectedIslands").GetValue(popup)).Length > 0) return;
            // The prefab's parts are its children, saved inactive (the popup shows them); their taps go to the popup.
            Array chosen = Array.CreateInstance(viewType, ChosenSlots);
            var empty = new GameObject[ChosenSlots];
            for (int i = 0; i < ChosenSlots; i++)
            {
                GameObject slot = PrefabPart("SelectedIsland " + (i + 1), popup.transform);
                Tap(slot, popup.gameObject, "OnSelectedIslandClick");
                chosen.SetValue(PickView(slot, viewType), i);
                empty[i] = PrefabPart("EmptyIsland " + (i + 1), popup.transform);
            }
            popupType.GetField("SelectedIslands").SetValue(popup, chosen);
            popupType.GetField("EmptyIslands").SetValue(popup, empty);

            // The list's first island is the prefab the others are copied from.
            var list = (tk2dUILayoutContainerSizer)popupType.GetField("ScrollerItems").GetValue(popup);
            GameObject island = PrefabPart("Island", list.transform);
            Tap(island, popup.gameObject, "OnIslandClick");
            PickView(island, viewType);
            list.AddLayout(island.AddComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            popupType.GetField("IslandPrefab").SetValue(popup, island);
        }

        /// <summary>A plain part of a prefab, saved inactive, under parent.</summary>
        private static GameObject PrefabPart(string name, Transform parent)
        {
            var part = new GameObject(name);
            part.SetActive(false);
            part.transform.SetParent(parent, false);
            return part;
        }

        /// <summary>The object's tk2dUIItem sends its taps, with itself, to the target's method.</summary>
        private static void Tap(GameObject on, GameObject target, string method)
        {
            tk2dUIItem item = on.GetComponent<tk2dUIItem>() ?? on.AddComponent<tk2dUIItem>();
            item.sendMessageTarget = target;
            item.SendMessageOnClickMethodName = method;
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

        private static void AddIslands(string name, string field, string containerField, Component controller)
        {
            var container = (GameObject)controller.GetType().GetField(containerField).GetValue(controller);
            Type islandType = SceneTable.GameType("GuildSiegeIsland");
            if (islandType == null) return;
            Array islands = Array.CreateInstance(islandType, Islands);
            for (int i = 0; i < Islands; i++)
            {
                var islandObject = EngineLoop.NewPlaceholder(name + " " + (i + 1));
                islandObject.transform.SetParent(container.transform, false);
                islandObject.AddComponent<Animator>();
                Tap(islandObject, controller.gameObject, "OnIslandClick");
                Component island = islandObject.AddComponent(islandType);
                EngineLoop.FillPlaceholders(island);
                islands.SetValue(island, i);
            }
            controller.GetType().GetField(field).SetValue(controller, islands);
        }
    }
}
