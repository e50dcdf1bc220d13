/*
 * Shows the current gravity multiplier as a small on-screen readout that pops up when gravity
 * changes and then settles back. Awake subscribes to level events: on a new level it waits for the
 * challenge to finish initialising, then listens for gravity changes, and on unload it calls
 * Reset. Each change restarts a scale coroutine that enlarges the readout, waits and shrinks it.
 * It also restarts a fade-in if the readout was hidden. A change to zero fades it out and
 * deactivates it. Scale and fade keep separate state enums, so each animation can restart without
 * disturbing the other.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class Gravity : MonoBehaviour
{
	public RectTransform rect;

	/// <summary>
	/// text shows the multiplier, and label is a second text whose alpha is tweened separately; cg
	/// fades the whole widget.
	/// </summary>
	public TextMeshProUGUI text;
	public TextMeshProUGUI label;
	public CanvasGroup cg;

	/// <summary>
	/// Scaling and fading each keep their own state, so SetGravity can decide separately whether to
	/// restart the scale animation and whether to fade in again.
	/// </summary>
	enum ScalingState { None, ScalingUp, FullScale, ScalingDown, SmallScale }
	ScalingState scalingState = ScalingState.None;

	enum FadingState { None, FadingIn, Visible, FadingOut, Invisible }
	FadingState fadingState = FadingState.None;

	/// <summary>
	/// Handles to the running coroutines are kept so that a later change or Reset can stop them
	/// before starting new ones.
	/// </summary>
	IEnumerator scaleAnimator;
	IEnumerator fadeAnimator;

	/// <summary>
	/// Durations are in seconds of real time: every tween ignores the time scale and every wait
	/// uses WaitForSecondsRealtime, so the readout animates even when game time is slowed or
	/// paused.
	/// </summary>
	public float scaleUpTime = 0.30f;
	public float scaleDelay = 0.30f;
	public float scaleDownTime = 1f;

	/// <summary>
	/// Alphas that text and label settle at when the readout is shrunk to scaleSmall.
	/// </summary>
	public float textFadeAlpha = 0.6f;
	public float labelFadeAlpha = 0.4f;

	public float scaleSmall = 0.75f;
	public float fadeInDelay = 0.20f;
	public float fadeOutDelay = 0.6f;

	void SubscribeEvents()
	{
		RenderRigManager.Event_RenderRigManager_NewLevel += OnNewChallengeManager;
		RenderRigManager.Event_RenderRigManager_UnloadingLevel += Reset;
	}

	void UnsubscribeEvents()
	{
		RenderRigManager.Event_RenderRigManager_NewLevel -= OnNewChallengeManager;
		RenderRigManager.Event_RenderRigManager_UnloadingLevel -= Reset;
	}

	void Awake()
	{
		SubscribeEvents();
	}

	void Start()
	{
		Reset();
	}

	void OnNewChallengeManager()
	{
		// The gravity subscription waits for the challenge init event, because the
		// ChallengeManager instance is not ready when a new level is first announced.
		ChallengeManager.instance.Event_ChallengeManager_ChallengeInitComplete += OnChallengeManagerReady;
	}

	void OnChallengeManagerReady()
	{
		// Unsubscribes at once so that a later init event does not add a second gravity handler.
		ChallengeManager.instance.Event_ChallengeManager_ChallengeInitComplete -= OnChallengeManagerReady;
		ChallengeManager.instance.Event_ChallengeManager_GravityChanged += SetGravity;
		SetGravity();
	}

	/// <summary>
	/// Called on each gravity change and once when the challenge becomes ready. Gravity 0 while the
	/// readout is already fading out or hidden does nothing.
	/// </summary>
	void SetGravity()
	{
		// ChallengeManager isn't initialized yet
		if (ChallengeManager.instance == null || this == null)
		{
			return;
		}

		// if going down, don't bother if already fading out or just faded out
		if (ChallengeManager.instance.gravity == 0)
		{
			if (fadingState == FadingState.FadingOut || fadingState == FadingState.Invisible)
			{
				return;
			}
		}

		// Coroutines cannot start on an inactive object. If a parent keeps the readout inactive in
		// the hierarchy, it is switched back off and the change is ignored.
		gameObject.SetActive(true);

		if (!gameObject.activeInHierarchy)
		{
			gameObject.SetActive(false);
			return;
		}

		RefreshText(ChallengeManager.instance.gravity);

		// ScalingUp is left out on purpose: an enlarge already in progress carries on and still
		// reaches the delay and shrink steps.
		if (scalingState == ScalingState.SmallScale || scalingState == ScalingState.FullScale || scalingState == ScalingState.ScalingDown)
		{
			// reset scale
			if (scaleAnimator != null)
			{
				StopCoroutine(scaleAnimator);
			}

			scaleAnimator = ScaleAnimCo();
			StartCoroutine(scaleAnimator);
		}

		// The fade-in must start after the scale restart. ScaleAnimCo cancels this object's tweens
		// synchronously before its first yield, and the fade tween is registered on this object.
		if (fadingState == FadingState.Invisible || fadingState == FadingState.FadingOut)
		{
			// reset fade
			if (fadeAnimator != null)
			{
				StopCoroutine(fadeAnimator);
			}

			StartCoroutine(FadeIn());
		}
	}

	/// <summary>
	/// Enlarges the readout if it is small or shrinking, holds it briefly, then shrinks it again.
	/// If gravity is zero, it also starts the fade-out that deactivates the object.
	/// </summary>
	IEnumerator ScaleAnimCo()
	{
		LeanTween.cancel(gameObject);

		if (scalingState == ScalingState.SmallScale || scalingState == ScalingState.ScalingDown)
		{
			// enlarge to standard size
			yield return StartCoroutine(ScaleUp());
		}

		// With scaleDelay 0.30 s, gravity 2 holds full size for 0.30 s. Gravity 0 holds for only
		// 0.12 s, and the 0.6 s fade-out then runs alongside the shrink.
		if (ChallengeManager.instance.gravity > 0)
		{
			// wait a small delay
			yield return new WaitForSecondsRealtime(scaleDelay);
		}
		else
		{
			// shorten this delay if setting to gravity 0 and fade out just a little bit faster
			yield return new WaitForSecondsRealtime(scaleDelay * 0.4f);

			fadeAnimator = FadeOutAndDisable();
			StartCoroutine(fadeAnimator);
		}

		// shrink to smaller size
		yield return StartCoroutine(ScaleDown());
	}

	IEnumerator FadeOutAndDisable()
	{
		yield return StartCoroutine(FadeOut());
		// Reset snaps the readout to its small, invisible resting state while the object is still
		// active.
		Reset();
		yield return null;
		// This waits one frame before deactivating, because deactivation stops this object's
		// coroutines.
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Tweens scale to 1 and both alphas to 1. Only the scale tween is awaited, and all three share
	/// the same duration and ease. With immediate true the duration is zero.
	/// </summary>
	IEnumerator ScaleUp(bool immediate = false)
	{
		scalingState = ScalingState.ScalingUp;

		int tweenId = LeanTween.scale(rect, Vector3.one, immediate ? 0 : scaleUpTime).setIgnoreTimeScale(true).setEase(LeanTweenType.easeOutCubic).id;

		// both text and label fade in
		{
			LeanTween.value(text.color.a, 1, immediate ? 0 : scaleUpTime).setIgnoreTimeScale(true).
				setEase(LeanTweenType.easeOutCubic).setOnUpdate((float v) =>
				{
					text.color = text.color.OverrideAlpha(v);
				});
		}
		LeanTween.value(label.color.a, 1, immediate ? 0 : scaleUpTime).setIgnoreTimeScale(true).
			setEase(LeanTweenType.easeOutCubic).setOnUpdate((float v) =>
			{
				label.color = label.color.OverrideAlpha(v);
			});

		yield return StartCoroutine(tweenId.WaitForLeanTween());
		scalingState = ScalingState.FullScale;
	}

	IEnumerator ScaleDown(bool immediate = false)
	{
		scalingState = ScalingState.ScalingDown;

		// Shrinks to scaleSmall on X and Y, keeping Z at 1, and dims text to textFadeAlpha and
		// label to labelFadeAlpha.
		int tweenId = LeanTween.scale(rect, new Vector3(scaleSmall, scaleSmall, 1), immediate ? 0 : scaleDownTime).setIgnoreTimeScale(true).setEase(LeanTweenType.easeOutCubic).id;

		// text alpha fades down and label alpha fades up
		{
			LeanTween.value(text.color.a, textFadeAlpha, immediate ? 0 : scaleUpTime).setIgnoreTimeScale(true).setEase(LeanTweenType.easeOutCubic).setOnUpdate((float v) =>
			{
				text.color = text.color.OverrideAlpha(v);
			});
		}
		LeanTween.value(label.color.a, labelFadeAlpha, immediate ? 0 : scaleUpTime).setIgnoreTimeScale(true).setEase(LeanTweenType.easeOutCubic).setOnUpdate((float v) =>
		{
			label.color = label.color.OverrideAlpha(v);
		});

		yield return StartCoroutine(tweenId.WaitForLeanTween());
		scalingState = ScalingState.SmallScale;
	}

	IEnumerator FadeIn(bool immediate = false)
	{
		fadingState = FadingState.FadingIn;

		// The tween is registered on gameObject, so LeanTween.cancel(gameObject) in ScaleAnimCo
		// and Reset can stop it.
		int tweenId = LeanTween.value(gameObject, cg.alpha, 1, immediate ? 0 : fadeInDelay).setIgnoreTimeScale(true).setEase(LeanTweenType.easeOutCubic).setOnUpdate((float v) =>
		{
			SetAlpha(v);
		}).id;

		yield return StartCoroutine(tweenId.WaitForLeanTween());
		fadingState = FadingState.Visible;
	}

	IEnumerator FadeOut(bool immediate = false)
	{
		fadingState = FadingState.FadingOut;

		int tweenId = LeanTween.value(gameObject, cg.alpha, 0, immediate ? 0 : fadeOutDelay).setIgnoreTimeScale(true).setEase(LeanTweenType.easeOutCubic).setOnUpdate((float v) =>
		{
			SetAlpha(v);
		}).id;

		yield return StartCoroutine(tweenId.WaitForLeanTween());
		fadingState = FadingState.Invisible;
	}

	void RefreshText(float gravity)
	{
		// One decimal place plus a suffix: 1.5 becomes "1.5x" and 2 becomes "2.0x".
		text.text = gravity.ToString("0.0") + "x";
	}

	void SetAlpha(float alpha)
	{
		cg.alpha = alpha;
	}

	/// <summary>
	/// Puts the readout into its resting state, small and fully transparent, showing 0.
	/// </summary>
	void Reset()
	{
		if (scaleAnimator != null)
		{
			StopCoroutine(scaleAnimator);
		}

		// cancel fades
		LeanTween.cancel(gameObject);

		RefreshText(0);
		// When active, zero-length tweens reach the resting state through the normal coroutines.
		// When inactive, coroutines cannot run, so values and states are set directly.
		if (gameObject.activeInHierarchy)
		{
			// animate to default scaled-down setting
			StartCoroutine(ScaleDown(true));
			StartCoroutine(FadeOut(true));
		}
		else
		{
			rect.localScale = new Vector3(scaleSmall, scaleSmall, 1);
			scalingState = ScalingState.SmallScale;

			SetAlpha(0);
			fadingState = FadingState.Invisible;
		}
	}
}
