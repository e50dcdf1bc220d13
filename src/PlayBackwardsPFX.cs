/*
 * Plays a particle system in reverse by re-simulating it from the start up to a shrinking time
 * each frame. The fixed random seed makes each re-simulation give the same particles.
 */
using UnityEngine;

public class PlayBackwardsPFX : MonoBehaviour
{
    public bool ignoreTimeScale;
    ParticleSystem ps;
    float duration;
    float playbackTime;

    void Awake()
    {
        ps = GetComponent<ParticleSystem>();
        ps.randomSeed = 1;
        duration = ps.duration;
		playbackTime = duration;
        Simulate(duration);
    }

    void OnEnable()
    {
        // Re-enabling restarts the reverse playback from the end.
        playbackTime = duration;
    }

    void Update()
    {
        // Counts down on scaled or unscaled time, depending on ignoreTimeScale.
        playbackTime -= !ignoreTimeScale ? Time.deltaTime : Time.unscaledDeltaTime;
        if (playbackTime < 0)
        {
            ps.Stop();
        }
        else
        {
            Simulate(playbackTime);
        }
    }

    private void Simulate(float time)
    {
        ps.Simulate(time, true, true);
    }

}
