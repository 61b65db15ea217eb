// Stand-in for Unity UI's Selectable, ColorBlock and Button (UnityEngine.UI): keep the colours and the
// interactable flag the game sets.
namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public bool interactable { get; set; } = true;
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }

        /// <summary>Unity UI's default tints: white, and a light grey when highlighted.</summary>
        internal static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
        };
    }

    public class Button : Selectable
    {
    }
}
