// The game's own CameraChase, re-created from its callers in src/ (not the original source).
using UnityEngine;

// The camera that chases the racer (or another target), ticked by RenderRigManager's LateUpdate:
// it sits `distance` behind its target, eases after it, turns toward the target rotation, and
// snaps straight there on a cut. FOVMultiplier widens the view on narrow screens.
public class CameraChase : MonoBehaviour
{
    public float distance = 50f;
    public float followSharpness = 8f;
    public float baseFieldOfView = 60f;

    GameObject target;
    Quaternion targetRotation = Quaternion.identity;
    bool cutPending;

    public float FOVMultiplier { get; set; } = 1f;

    void OnEnable()
    {
        RenderRigManager.Event_RenderRigManager_Cut += Cut;
    }

    void OnDisable()
    {
        RenderRigManager.Event_RenderRigManager_Cut -= Cut;
    }

    void Cut()
    {
        cutPending = true;
    }

    public void SetTarget(GameObject target, Quaternion rotation, bool cut)
    {
        this.target = target;
        targetRotation = rotation;
        cutPending = cut;
    }

    public void CustomLateUpdate()
    {
        Camera cam = GetComponent<Camera>();
        if (cam != null) cam.fieldOfView = baseFieldOfView * FOVMultiplier;
        if (target == null) return;

        Vector3 goal = target.transform.position + new Vector3(0f, 0f, -distance);
        if (cutPending)
        {
            transform.position = goal;
            transform.rotation = targetRotation;
            cutPending = false;
            return;
        }
        float k = 1f - Mathf.Exp(-followSharpness * Time.unscaledDeltaTime);
        transform.position = Vector3.Lerp(transform.position, goal, k);
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, k);
    }
}
