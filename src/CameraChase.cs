// The game's own CameraChase, re-created from its callers in src/ (not the original source).
using System;
using UnityEngine;

/// <summary>
/// The camera that chases the racer (or another target); RenderRigManager ticks it in its
/// LateUpdate.
/// </summary>
public class CameraChase : MonoBehaviour
{
    GameObject target;
    Quaternion targetRotation;
    bool cutPending;

    public float FOVMultiplier { get; set; } = 1f;

    public void SetTarget(GameObject target, Quaternion rotation, bool cut)
    {
        this.target = target;
        targetRotation = rotation;
        cutPending = cut;
    }

    public void CustomLateUpdate()
    {
        throw new NotImplementedException();
    }
}
