/*
 * Makes a text label drift upward while it fades out, then destroys its object. Awake gives the
 * Rigidbody2D a fixed upward velocity and starts a tween from 0 to 1 that ignores time scale,
 * calls Set on each update and calls Destroy at the end.
 */
using System;
using UnityEngine;

public class FXTimeExtensionIndicator : MonoBehaviour
{
	public AnimationCurve fade;

	public UnityEngine.UI.Text text;

	public float moveSpeed = 2f;

	public float duration = 2f;

	private Color begin;

	private Color end;

	private void Awake()
	{
		begin = text.color;
		end = begin.OverrideAlpha(0f);
		GetComponent<Rigidbody2D>().velocity = Vector2.up * moveSpeed;
		LeanTween.value(gameObject, 0f, 1f, duration).setEase(LeanTweenType.linear).setIgnoreTimeScale(true).setOnUpdate(delegate(float v)
		{
			Set(v);
		})
			.setOnComplete((Action)Destroy);
	}

	private void Set(float v)
	{
		Color colour = Color.Lerp(end, begin, fade.Evaluate(v));
		// Two frames out of every four cut the alpha to 65%, which makes the text flicker as it
		// fades.
		if (Time.frameCount % 4 < 2)
		{
			colour = colour.OverrideAlpha(colour.a * 0.65f);
		}
		text.color = colour;
	}

	private void Destroy()
	{
		UnityEngine.Object.Destroy(gameObject);
	}
}
