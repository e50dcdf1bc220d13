/*
 * Picks a random alpha between randMin and randMax and writes it to whichever of the CanvasGroup,
 * Text and Image alpha flags are on.
 */
using UnityEngine;
using UnityEngine.UI;

public class Flicker : MonoBehaviour
{
    [Tooltip("how many frames between refreshes")] public int refreshInterval;

    [Header("Apply to:")]
    public bool applyToCanvasGroup;
	public bool applyToTextAlpha;
    public bool applyToImageAlpha;
    
    private CanvasGroup canvasGroup;
    private Text text;
    private Image image;
    private float alpha;

    private int wait;

    [Header("Flicker:")]
    public float randMin = 0.6f;
    public float randMax = 1f;

    void Awake ()
    {
		canvasGroup = GetComponent<CanvasGroup>();
        text = GetComponent<Text>();
        image = GetComponent<Image>();
    }

    void Update ()
	{
		if (wait > 0) {
			wait--;
			return;
		}
		alpha = Random.Range(randMin, randMax);
        if (applyToCanvasGroup) canvasGroup.alpha = alpha;
        if (applyToTextAlpha) text.color = text.color.OverrideAlpha(alpha);
        if (applyToImageAlpha) image.color = image.color.OverrideAlpha(alpha);
		// After each change, refreshInterval frames are skipped. With 2, the alpha changes on
		// frames 0, 3, 6 and so on; with 0, it changes every frame.
		wait = refreshInterval;
    }
}
