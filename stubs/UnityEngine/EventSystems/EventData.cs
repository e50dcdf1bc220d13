// Stand-in for Unity's UnityEngine.EventSystems.BaseEventData and PointerEventData (plain re-implementation for the host; not Unity's code).
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }
}
