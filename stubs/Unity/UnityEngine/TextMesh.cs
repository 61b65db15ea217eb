// Stand-in for Unity's TextMesh (UnityEngine): nothing is drawn; it keeps its colour.
namespace UnityEngine
{
    public class TextMesh : Component
    {
        public Color color { get; set; } = Color.white;
    }
}
