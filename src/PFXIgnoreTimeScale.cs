/*
 * Advances the particle system by unscaled time each frame, so it keeps playing when timeScale is
 * zero.
 */
using UnityEngine;

public class PFXIgnoreTimeScale: MonoBehaviour {
    private ParticleSystem ps;
 
    void Start()
    {
        ps = GetComponent<ParticleSystem>();
    }
 
    void Update()
    {
        // withChildren true and restart false continue the simulation from its current time.
        ps.Simulate(Time.unscaledDeltaTime, true, false);
        if(!ps.loop && ps.time >= ps.duration && ps.particleCount == 0) {
            ps.Stop ();
        }
    }
}
