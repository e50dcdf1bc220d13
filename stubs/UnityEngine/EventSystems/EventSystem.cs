// Stand-in for Unity's UnityEngine.EventSystems.EventSystem (plain re-implementation for the host; not Unity's code).
// Pointer input itself comes from the host through StandIn.Pointer.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        [SerializeField] int m_DragThreshold = 10;

        public int pixelDragThreshold { get => m_DragThreshold; set => m_DragThreshold = value; }

        protected virtual void OnEnable() { current = this; }

        protected virtual void OnDisable() { if (current == this) current = null; }
    }
}
