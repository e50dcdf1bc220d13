using UnityEngine;

public class PSEmissionRateAnimator : MonoBehaviour
{

    private ParticleSystem ps;
    private float originalRate;

	void Start ()
	{
        ps = GetComponent<ParticleSystem>();
        // The rate set in the inspector is the baseline that noise scales.
        originalRate = ps.emission.rateOverTime.constantMax;

        if (randomiseTimeOffset) {
            // A random offset lets several emitters sample different parts of the noise.
            rand = Random.Range(0f, 100f);
        }
    }

	public float speed1 = 1f;
	public float multi1 = 0.65f;

	public float speed2 = 3f;
	public float multi2 = 0.3f;

	public float speed3 = 8f;
	public float multi3 = 0.15f;

	public float gain = 0.1f;

	public bool clamp = true;

    public bool randomiseTimeOffset = true;
    private float rand;

	void Update ()
	{
		// Three Perlin octaves at rising speeds are added on top of gain. With default multipliers
		// and noise near 0.5 each, val is about 0.1 + 0.325 + 0.15 + 0.075 = 0.65.
		float val = gain;
		// Unlike the other effects here, this follows scaled Time.time.
		val += Mathf.PerlinNoise(Time.time * speed1 + rand, 0f) * multi1;
		val += Mathf.PerlinNoise(Time.time * speed2 + rand, 0.25f) * multi2;
		val += Mathf.PerlinNoise(Time.time * speed3 + rand, 0.5f) * multi3;
		if (clamp) val = Mathf.Clamp01(val);
        ParticleSystem.EmissionModule em = ps.emission;
        em.rateOverTime = new ParticleSystem.MinMaxCurve(originalRate * val);
    }
}
