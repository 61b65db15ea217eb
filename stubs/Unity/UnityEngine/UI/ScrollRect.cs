// Stand-in for Unity UI's ScrollRect (UnityEngine.UI): nothing scrolls by itself; it keeps its content, inertia
// flag and velocity.
namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
        [SerializeField] private RectTransform m_Content;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public bool inertia { get; set; } = true;
        public Vector2 velocity { get; set; }
    }
}
