// Stand-in for TextMesh Pro's assets and settings (TMP_FontAsset, TMP_Glyph, TMP_SpriteAsset,
// TMP_Settings, TextAlignmentOptions; TMPro, old TMP ~1.2-1.3): a font keeps its material and a
// glyph table that holds no glyphs (there is no font data here).
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        public Material material;

        private readonly Dictionary<int, TMP_Glyph> m_characterDictionary = new Dictionary<int, TMP_Glyph>();

        /// <summary>Glyphs by character code.</summary>
        public Dictionary<int, TMP_Glyph> characterDictionary => m_characterDictionary;
    }

    public class TMP_Glyph
    {
    }

    public class TMP_SpriteAsset : ScriptableObject
    {
    }

    public class TMP_Settings : ScriptableObject
    {
        /// <summary>The sprite asset for inline sprites when a text names none.</summary>
        public static TMP_SpriteAsset defaultSpriteAsset { get; set; }
    }

    public enum TextAlignmentOptions
    {
        Left = 513,
        Center = 514,
    }
}
