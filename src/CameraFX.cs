// The game's own CameraFX, re-created from its callers in src/ (not the original source).
using UnityEngine;

// The post-effects camera; RenderRigManager ticks it after the chase camera, and it takes the
// chase camera's place and view so the effects cover the same picture.
public class CameraFX : MonoBehaviour
{
    public void CustomLateUpdate()
    {
        CameraChase chase = RenderRigManager.instance.GetChaseCamera();
        transform.position = chase.transform.position;
        transform.rotation = chase.transform.rotation;
        Camera own = GetComponent<Camera>(), chaseCam = chase.GetComponent<Camera>();
        if (own != null && chaseCam != null) own.fieldOfView = chaseCam.fieldOfView;
    }
}
