// The game's own FXPushZoneParticles, re-created from its callers in src/ (not the original source).
using UnityEngine;

// Particles that follow the racer and stream along the push of the zone it is in: Show turns the
// emission on, facing the zone's push; Hide turns it off.
public class FXPushZoneParticles : MonoBehaviour
{
    GameObject followTarget;
    ParticleSystem ps;

    void Awake()
    {
        ps = GetComponent<ParticleSystem>();
        SetEmission(false);
    }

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
        transform.rotation = zone.transform.rotation;
        SetEmission(true);
    }

    public void Hide()
    {
        SetEmission(false);
    }

    void SetEmission(bool on)
    {
        if (!ps) return;
        ParticleSystem.EmissionModule em = ps.emission;
        em.enabled = on;
    }
}
