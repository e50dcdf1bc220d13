// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour (plain re-implementation for the host; not Unity's code).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return enabled && gameObject.activeInHierarchy; }
    }
}
