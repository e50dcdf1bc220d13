/*
 * Draws a ring with a LineRenderer that shrinks toward its centre while it thins and fades, then
 * destroys its object. Start runs an easeOutCubic tween from 1 to 0 over maxLife that ignores time
 * scale. Each update passes the tween value to Refresh, which turns it into a radius, a width and
 * a colour for UpdateLineRenderer, and the tween ends with Remove.
 */
using System;
using UnityEngine;

public class NavShockwave : MonoBehaviour
{
	public AnimationCurve intensity;

	private LineRenderer lr;

	public float maxLife = 10f;

	public float maxSize = 200f;

	public float lineWidth = 1f;

	public int sides = 16;

	public Color col = new Color(1f, 1f, 0f);

	private void Start()
	{
		lr = GetComponent<LineRenderer>();
		LeanTween.value(gameObject, 1f, 0f, maxLife).setEase(LeanTweenType.easeOutCubic).setOnUpdate(delegate(float s)
		{
			Refresh(s);
		})
			.setOnComplete((Action)delegate
			{
				Remove();
			})
			.setIgnoreTimeScale(true);
	}

	private void Refresh(float s)
	{
		float strength = intensity.Evaluate(s);
		// Odd frames halve the alpha to make the ring flicker.
		float alpha = ((Time.frameCount % 2 != 0) ? (strength * 0.5f) : strength);
		UpdateLineRenderer(sides, s * maxSize, lineWidth * strength, col.OverrideAlpha(col.a * alpha));
	}

	private void UpdateLineRenderer(int sides, float scale, float width, Color colour)
	{
		lr.SetWidth(width, width);
		lr.SetColors(colour, colour);
		lr.SetVertexCount(sides + 1);
		// The ring uses sides+1 points, and the last point equals the first, which closes the
		// loop. For example, 16 sides give steps of 22.5 degrees and 17 points.
		float stepDegrees = 360f / sides;
		Vector2 point = Vector2.up * scale;
		for (int i = 0; i <= sides; i++)
		{
			lr.SetPosition(i, point);
			point = Quaternion.Euler(0f, 0f, stepDegrees) * point;
		}
	}

	private void Remove()
	{
		Destroy(gameObject);
	}
}
