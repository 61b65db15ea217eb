// Stand-in for Unity UI's Text (UnityEngine.UI): keeps its text (and colour, from Graphic).
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = string.Empty;
    }
}
