// Stand-in for Unity's PointerEventData (UnityEngine.EventSystems): the event passed to pointer handlers.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }
}
