// Stand-in for the content of the game's MapScreen scene (not written): the map scroller's pool of
// campaign islands, each with its row of mission nodes, as the scene's inspector wires them. Islands
// are named "Island 1".."Island 3" until the scroller renames them "Campaign <id>"; nodes are
// "Node 1".."Node 5", so a node is touched as "Campaign 1/Node 3 OnAction".
using System;
using System.Reflection;
using UnityEngine;

namespace Player
{
    public static class MapScene
    {
        private const int Islands = 3;
        private const int NodesPerIsland = 5;

        /// <summary>Fills MapSceneController.Scroller.CampaignViews with islands and their nodes.</summary>
        public static void Build(Component controller)
        {
            object scroller = Field(controller, "Scroller");
            Type islandType = SceneTable.GameType("MapCampaignView"), nodeType = SceneTable.GameType("MapNodeView");
            if (scroller == null || islandType == null || nodeType == null) return;
            Transform container = (Transform)Field(scroller, "Container");

            Array islands = Array.CreateInstance(islandType, Islands);
            for (int i = 0; i < Islands; i++)
            {
                var islandObject = EngineLoop.NewPlaceholder("Island " + (i + 1));
                islandObject.transform.SetParent(container, false);
                Component island = islandObject.AddComponent(islandType);
                Array nodes = Array.CreateInstance(nodeType, NodesPerIsland);
                for (int j = 0; j < NodesPerIsland; j++)
                {
                    var nodeObject = EngineLoop.NewPlaceholder("Node " + (j + 1));
                    nodeObject.transform.SetParent(islandObject.transform, false);
                    Component node = nodeObject.AddComponent(nodeType);
                    EngineLoop.FillPlaceholders(node);
                    nodes.SetValue(node, j);
                }
                islandType.GetField("Nodes").SetValue(island, nodes);
                EngineLoop.FillPlaceholders(island);
                islands.SetValue(island, i);
            }
            scroller.GetType().GetField("CampaignViews").SetValue(scroller, islands);
        }

        private static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public)?.GetValue(target);
        }
    }
}
