/*
 * Every frequency seconds of real time, jumps the material's main texture offset to a random grid
 * step from its starting offset. It also tweens the tint towards a copy at three-quarter alpha.
 * The starting offset and tint are captured in Awake and written back in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Not managed (read: spaghetti) animator for space material.
/// Moves the UVs and alpha around for a sense of movement.
/// </summary>
public class UnmanagedSpaceMaterialAnimator : MonoBehaviour {

	public Material mat;
	public float frequency = 0.2f;
	public int steps = 16;
	private Vector2 origOffset;
	private Color origCol;
	private Color fadeCol;
	private int tweenID = -1;
	private float fadeOut = 1f;

	public void Awake () {
		origOffset = mat.GetTextureOffset("_MainTex");
		origCol = mat.GetColor("_TintColor");
		fadeCol = origCol.OverrideAlpha(origCol.a *0.75f);
		StartCoroutine(Animate());
	}

	public void OnDestroy () {
		mat.SetTextureOffset("_MainTex", origOffset);
		mat.SetColor("_TintColor", origCol);
	}

	private IEnumerator Animate () {
		while(true) {
			// Integer Random.Range excludes its maximum, so with steps 16 each axis takes one of
			// 0/16 to 14/16.
			var newOffset = new Vector2((float)Random.Range(0, steps-1) / steps, (float)Random.Range(0, steps-1) / steps) + origOffset;
			mat.SetTextureOffset("_MainTex", newOffset);
			// Cancelling the previous tween by id keeps a single tween driving the tint.
			LeanTween.cancel(tweenID);
			tweenID = LeanTween.value(gameObject, 0f, 1f, frequency).setOnUpdate( (float v) => { SetCol(Color.Lerp(origCol, fadeCol, v)); } ).id;
			yield return new WaitForSecondsRealtime(frequency);
		}
	}

	private void SetCol(Color c)
	{
		// fadeOut scales the alpha of every tint written.
		mat.SetColor("_TintColor", c.OverrideAlpha(c.a * fadeOut));
	}

    /// <summary>
    /// Stops the cycling and fades the current tint alpha to zero over two seconds.
    /// </summary>
    private void Trigger()
    {
        StopAllCoroutines();
		LeanTween.cancel(gameObject);
		var col = mat.GetColor("_TintColor");
		LeanTween.value(gameObject, 1f, 0f, 2f).setOnUpdate( (float v) => { SetCol(col.OverrideAlpha(col.a * v)); } );
    }
}
