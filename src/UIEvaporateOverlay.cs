/*
 * Draws a two-image radial overlay that follows a target object and eases toward the value passed
 * to Set. Update lerps current toward target in unscaled time, and every change of current runs
 * Refresh. Refresh hides the canvas above 0.95 and otherwise derives fill, mirrored rotation and a
 * theme tint from current. Theme changes update the tint colours.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIEvaporateOverlay : MonoBehaviour 
{
	public Canvas canvas;
	public Image image1;
	private RectTransform image1r;
	public Image image2;
	private RectTransform image2r;

	public AnimationCurve transparency;

	private Transform followTarget;

	private float _current;
	private float target;

	public float 	lerpSpeed		= 5f;

	/// <summary>
	/// These stay white and clear until RefreshColors runs on a theme change.
	/// </summary>
	private Color	racerBody		= Color.white;
	private Color	racerBodyClear	= Color.clear;


	#region Properties
	private float current 
	{
		get 
		{
			return _current;
		}
		set 
		{
            // Refresh runs only on an actual change, so frames where the lerp leaves the value
            // unchanged do no UI work.
            if (_current != value) 
			{
				_current = value;
				Refresh();
			}
		}
	}
	#endregion


	#region Functions
	private void OnEnable()
	{
		ThemeManager.Event_ThemeManager_ThemeChanged 	+= RefreshColors;
	}

	private void OnDisable()
	{
		ThemeManager.Event_ThemeManager_ThemeChanged 	-= RefreshColors;
	}


	void Awake ()
	{
		image1r = image1.GetComponent<RectTransform>();
		image2r = image2.GetComponent<RectTransform>();
	}


	private void RefreshColors()
	{
        racerBody 	= ThemeManager.instance.GetCurrentTheme().racerBody;

        racerBodyClear = racerBody.OverrideAlpha(0f);
	}


	public void Set(float v, bool force=false)
	{
        target = v;

        if (force) 
		{
			// With force set, the easing is skipped and the overlay refreshes immediately, unless
			// current already equals v.
			current = target;
		}
	}


	public void SetFollowTarget(GameObject go)
	{
        followTarget = go.transform;
	}


	private void Update()
	{
		// Unscaled time keeps the easing running while the game is paused or slowed. Each frame
		// closes lerpSpeed × delta of the remaining gap, for example 5 × 0.02 = 10%.
		current = Mathf.Lerp(current, target, lerpSpeed * Time.unscaledDeltaTime);
	}


	private void LateUpdate()
	{
		if (followTarget) 
		{
			transform.position 	= followTarget.position;
		}
	}


	private void Refresh()
	{
		// Visibility
        bool visible 				= current <= 0.95f;
        canvas.enabled 				= image1.enabled = image2.enabled = visible;

        if (!visible) return;

        // Fill
        float half 					= current / 2f;
        // Each image fills a quarter of the value. For example, current 0.8 gives half 0.4, a fill
        // of 0.2 each, and z = Lerp(-180, 0, 0.4) = -108.
        image1.fillAmount = image2.fillAmount = half / 2f;

        // Rotation
        float z 					= Mathf.Lerp(-180f, 0f, half);
        // Flipping image 1 by 180° on Y makes the two fills mirror each other at the same angle.
        image1r.rotation 			= Quaternion.Euler(0f, 180f, z);
        image2r.rotation 			= Quaternion.Euler(0f, 0f, z);

        // Colour
        SetCol(Color.Lerp(racerBodyClear, racerBody, transparency.Evaluate(current)));
	}


	private void SetCol(Color c)
	{
        image1.color = c;
        image2.color = c;
	}
	#endregion
}
