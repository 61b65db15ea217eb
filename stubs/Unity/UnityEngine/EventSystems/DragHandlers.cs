// Stand-in for Unity's drag handler interfaces (UnityEngine.EventSystems): what a component implements to hear a
// drag begin and end.
namespace UnityEngine.EventSystems
{
    public interface IBeginDragHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
