// Stand-in for CUL.UI's UIViewController (plain re-implementation for the host; not CUL's code).
using UnityEngine;

namespace CUL.UI
{
    // Base of the game's screen controllers; sits beside a UIView, which calls the lifecycle.
    public class UIViewController : MonoBehaviour
    {
        // True from just before ViewDidActivate until just before ViewWillDeactivate.
        public bool IsActive { get; internal set; }

        public virtual void ViewDidActivate() { }
        public virtual void ViewWillDeactivate() { }
        public virtual void ViewDidDeactivate() { }
    }
}
