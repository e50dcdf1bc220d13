// The game's own FXPushZoneParticles, re-created from its callers in src/ (not the original source).
using System;
using UnityEngine;

/// <summary>
/// Particles that follow the racer and show while it is inside a push zone.
/// </summary>
public class FXPushZoneParticles : MonoBehaviour
{
    GameObject followTarget;

    public void SetFollowTarget(GameObject target)
    {
        followTarget = target;
    }

    void LateUpdate()
    {
        if (followTarget) transform.position = followTarget.transform.position;
    }

    public void Show(PushZone zone)
    {
    }

    public void Hide()
    {
    }
}
