// Stand-in for Unity's CanvasGroup and CanvasRenderer (UnityEngine): nothing is drawn; a group keeps its alpha
// and interactable flag.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }

    public class CanvasRenderer : Component
    {
    }
}
