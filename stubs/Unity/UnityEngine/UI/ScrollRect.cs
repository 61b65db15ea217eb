// Stand-in for Unity UI's ScrollRect (UnityEngine.UI): nothing scrolls by itself; it keeps its content, inertia
// flag and velocity.
namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content { get; set; }
        public bool inertia { get; set; } = true;
        public Vector2 velocity { get; set; }
    }
}
