// Stand-in for Unity's UnityEngine.UI.ScrollRect (plain re-implementation for the host; not Unity's code).
// Data only: the scroll position is kept as set; there is no dragging or inertia to stop.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        float m_VerticalNormalizedPosition;

        public float verticalNormalizedPosition { get => m_VerticalNormalizedPosition; set => m_VerticalNormalizedPosition = value; }

        public void StopMovement() { }
    }
}
