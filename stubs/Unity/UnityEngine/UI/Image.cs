// Stand-in for Unity UI's Image (UnityEngine.UI): keeps its sprite (and colour, from Graphic).
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }
}
