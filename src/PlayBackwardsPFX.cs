using UnityEngine;

public class PlayBackwardsPFX : MonoBehaviour
{
    public bool ignoreTimeScale;
    ParticleSystem ps;
    float lifetime;
    float life;

    void Awake()
    {
        ps = GetComponent<ParticleSystem>();
        // A fixed seed makes each simulate call replay the same particles, so stepping the time
        // backwards looks like reverse playback.
        ps.randomSeed = 1;
        lifetime = ps.duration;
		life = lifetime;
        Simulate(lifetime);
    }

    /// <summary>
    /// Re-enabling restarts the reverse playback from the end.
    /// </summary>
    void OnEnable()
    {
        life = lifetime;
    }

    /// <summary>
    /// Each frame resimulates from the start up to a shrinking time, which costs more the longer
    /// the duration.
    /// </summary>
    void Update()
    {
        life -= !ignoreTimeScale ? Time.deltaTime : Time.unscaledDeltaTime;
        if (life < 0)
        {
            ps.Stop();
        }
        else
        {
            Simulate(life);
        }
    }

    private void Simulate(float time)
    {
        ps.Simulate(time, true, true);
    }

}
