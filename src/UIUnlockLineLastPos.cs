/*
 * Flickers and fades a UI Image out after Go is called, then destroys its object. Go stores the
 * colour with reduced alpha. A tween from 1 to 0 then passes its value to Refresh on each update
 * and calls Remove at the end.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIUnlockLineLastPos : MonoBehaviour
{
	private Image image;

	private Color col;

	public float time = 1.5f;

	public float alphaMultiplier = 0.5f;

	public float flickerMultiplier = 0.25f;

	private void Awake()
	{
		image = GetComponent<Image>();
	}

	public void Go(Color c)
	{
		// The alpha is scaled once here. Refresh then scales it further by the flicker and by fade.
		col = c.OverrideAlpha(c.a * alphaMultiplier);
		GetComponent<Image>().color = col;
		LeanTween.value(gameObject, 1f, 0f, time).setEase(LeanTweenType.easeInExpo).setOnUpdate(delegate(float fade)
		{
			Refresh(fade);
		})
			.setOnComplete((Action)delegate
			{
				Remove();
			});
	}

	private void Refresh(float fade)
	{
		Color color = col;
		// Two frames out of every four scale the alpha down further. Example: with c.a = 1 the
		// stored alpha is 0.5, so at fade 0.5 a dim frame shows 0.5 × 0.25 × 0.5 = 0.0625.
		if (Time.frameCount % 4 < 2)
		{
			color.a *= flickerMultiplier;
		}
		color.a *= fade;
		image.color = color;
	}

	private void Remove()
	{
		Destroy(gameObject);
	}
}
