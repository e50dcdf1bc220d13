// The game's own CameraUI, re-created from its callers in src/ (not the original source).
using UnityEngine;

// The camera that draws the UI canvas; RenderRigManager ticks it after the chase camera. The
// canvas is counter-rotated by the rig, so the UI camera itself stays where the scene put it.
public class CameraUI : MonoBehaviour
{
    public void CustomLateUpdate()
    {
    }
}
