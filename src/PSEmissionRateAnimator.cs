/*
 * Scales the particle emission rate it found at Start by layered Perlin noise, so emission pulses
 * irregularly rather than staying constant.
 */
using UnityEngine;

public class PSEmissionRateAnimator : MonoBehaviour
{

    private ParticleSystem ps;
    private float originalRate;

	void Start ()
	{
        ps = GetComponent<ParticleSystem>();
        // The maximum of the starting rate curve becomes the full rate that later scales multiply.
        originalRate = ps.emission.rateOverTime.constantMax;

        if (randomiseTimeOffset) {
            // A random offset moves where each instance samples the noise, so copies of this
            // effect do not pulse in step.
            timeOffset = Random.Range(0f, 100f);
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
    private float timeOffset;

	void Update ()
	{
		// Three Perlin octaves at rising speeds are added on top of gain. With default multipliers
		// and noise near 0.5 each, rateScale is about 0.1 + 0.325 + 0.15 + 0.075 = 0.65.
		float rateScale = gain;
		rateScale += Mathf.PerlinNoise(Time.time * speed1 + timeOffset, 0f) * multi1;
		rateScale += Mathf.PerlinNoise(Time.time * speed2 + timeOffset, 0.25f) * multi2;
		rateScale += Mathf.PerlinNoise(Time.time * speed3 + timeOffset, 0.5f) * multi3;
		// Without clamping, a sum above 1 pushes the rate past the original.
		if (clamp) rateScale = Mathf.Clamp01(rateScale);
        ParticleSystem.EmissionModule em = ps.emission;
        em.rateOverTime = new ParticleSystem.MinMaxCurve(originalRate * rateScale);
    }
}
