// Stand-in for Unity's UnityEngine.UI.GraphicRaycaster (plain re-implementation for the host; not Unity's code).
// While disabled, StandIn.Pointer does not reach the objects under it.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : UIBehaviour { }
}
