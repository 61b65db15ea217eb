// Stand-in for Unity's LayerMask (UnityEngine): the project's layer table, fixed (Unity's built-in layers plus the game's own).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly Dictionary<string, int> s_layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
            { "Popups", 8 }, { "Disabled Popups", 9 }, { "Effects", 10 },
        };

        /// <summary>The layer index of the named layer, or -1 when there is no such layer.</summary>
        public static int NameToLayer(string layerName) =>
            layerName != null && s_layers.TryGetValue(layerName, out int layer) ? layer : -1;
    }
}
