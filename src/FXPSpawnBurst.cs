// The game's own FXPSpawnBurst, re-created from its callers in src/ (not the original source).
using System.Collections;
using UnityEngine;

// A one-shot particle burst (the reveal of a file or talk node on the galaxy map): on its first frame
// every particle system under it emits `count` particles, in the colour SetColour gave (called right
// after Instantiate), and the object removes itself once they have lived out their lifetime.
public class FXPSpawnBurst : MonoBehaviour
{
    public int count = 24;

    IEnumerator Start()
    {
        float life = 0f;
        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
        {
            ps.Emit(count);
            life = Mathf.Max(life, ps.main.startLifetime.constant);
        }
        yield return new WaitForSeconds(life);
        Destroy(gameObject);
    }

    public void SetColour(Color c)
    {
        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
        {
            ParticleSystem.MainModule main = ps.main;
            main.startColor = c;
        }
    }
}
