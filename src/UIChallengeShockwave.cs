/*
 * Plays a one-shot polygon ring that grows, flickers near its full size and fades, then destroys
 * its object. StartShockwave needs the LineRenderer that Awake finds. It picks the colour for the
 * requested Colour and starts Begin. Begin waits one frame, computes the unit directions and runs
 * a tween from 0.45 to 1 that ignores time scale, drives Refresh and finally calls Remove.
 */
using System;
using System.Collections;
using UnityEngine;

public class UIChallengeShockwave : MonoBehaviour
{
	public enum Colour
	{
		LevelComplete,
		Rogue,
		FinalFile,
		InteractionHint
	}

	private Color col;

	public Color standardCol = Color.yellow;

	public Color rogueCol = Color.red;

	public Color finalFileCol = Color.white;

	public Color interactionHintCol = Color.white;

	private LineRenderer lr;

	private float duration = 1.3f;

	private float size = 100f;

	public int sides = 8;

	private Vector2[] angles;

	private const float FlickerThreshold = 0.75f;

	private const float fadeThreshold = 0.85f;

	private void Awake()
	{
		lr = GetComponent<LineRenderer>();
	}

	/// <summary>
	/// The size value is the ring's radius when the tween ends, and the ring starts at 45% of that
	/// radius.
	/// </summary>
	public void StartShockwave(float size, Colour colour = Colour.LevelComplete)
	{
		this.size = size;
		switch (colour)
		{
		case Colour.LevelComplete:
			col = standardCol;
			break;
		case Colour.Rogue:
			col = rogueCol;
			break;
		case Colour.FinalFile:
			col = finalFileCol;
			break;
		case Colour.InteractionHint:
			col = interactionHintCol;
			break;
		default:
			col = standardCol;
			break;
		}
		SetCol(col);
		StartCoroutine(Begin());
	}

	private IEnumerator Begin()
	{
		// The points are built only after this wait, so a change to sides made in the same frame
		// as StartShockwave still takes effect.
		yield return null;
		Vector2 direction = Vector2.up;
		angles = new Vector2[sides + 1];
		for (int i = 0; i <= sides; i++)
		{
			angles[i] = direction;
			direction = Quaternion.Euler(0f, 0f, 360f / sides) * direction;
		}
		LeanTween.value(gameObject, 0.45f, 1f, duration).setEase(LeanTweenType.easeOutExpo).setOnUpdate(delegate(float s)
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
		lr.SetVertexCount(sides + 1);
		for (int i = 0; i <= sides; i++)
		{
			lr.SetPosition(i, angles[i] * s * size);
		}
		// Above 0.75 the ring flickers. Its alpha falls to zero as s moves from 0.85 to 1. For
		// example, s = 0.925 gives InverseLerp(1, 0.85, 0.925) = 0.5, and any s below 0.85 clamps
		// the factor to 1. At or below 0.75, the colour set by StartShockwave stays in place.
		if (s > FlickerThreshold)
		{
			Color color = col;
			if (Time.frameCount % 4 < 2)
			{
				color.a *= 0.5f;
			}
			color.a *= Mathf.InverseLerp(1f, fadeThreshold, s);
			SetCol(color);
		}
	}

	private void Remove()
	{
		Destroy(gameObject);
	}

	private void SetCol(Color colour)
	{
		lr.SetColors(colour, colour);
	}
}
