/*
 * Flickers the attached Image's alpha each frame using slow and fast Perlin noise, offset by local
 * position so separate glows drift out of step.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardGlowAnimator : MonoBehaviour
{
	Image leaderboardGlow;

	void Start ()
	{
		leaderboardGlow = GetComponent<Image>();
	}
	
	void Update ()
	{
		float alpha = 1.15f;

		alpha -= Mathf.PerlinNoise(0f, Time.time * 2f + (transform.localPosition.x + transform.localPosition.y)) * 0.75f;
		alpha -= Mathf.PerlinNoise(1f, Time.time * 13f + (transform.localPosition.x + transform.localPosition.y)) * 0.35f;

		leaderboardGlow.color = new Color(1f, 1f, 1f, alpha);
	}
}
