/*
 * Awake caches the Text, TextMeshProUGUI and Image on this object, with their starting colours,
 * for whichever affect flags are set at that moment. Pulse snaps each cached graphic to
 * targetColour and tweens it back to the cached or override colour. A completion callback can then
 * switch off a graphic that ended fully transparent.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// Flashes the text and/or image to a target colour, then tweens back to the original (or override) colour.
public class FeedbackPulse : MonoBehaviour
{
    [Header("Affect what?")]
    public bool affectText;
    public bool affectImage;
    /// <summary>
    /// When set, Pulse and Reset first cancel every LeanTween on this GameObject, so a tween from
    /// an earlier pulse cannot keep running over the new colours.
    /// </summary>
    [Space(20)] public bool cancelTweensFirst;

    [Header("Override original colour")]
    [Tooltip("It'll return to this colour instead of the original, if used. Call Reset() to reset.")]
    public bool useOverrideColour;

    private Text text;
    private TextMeshProUGUI textMP;
    private Color backupColTxt;

    private Image image;
    private Color backupColImg;

    /// <summary>
    /// Checked by the completion callbacks: a graphic is disabled only when its alpha is exactly
    /// zero after the tween, e.g. when it returns to a backup colour with alpha 0.
    /// </summary>
    public bool disableIfInvisible = true;

    [Header("Pulse")]
    public Color targetColour = Color.white;
    public float transitionTime = 0.15f;
    public Color overrideColour = Color.white;

    void Awake()
    {
       FetchOriginalCol();
    }

    public void Pulse()
    {
        if (cancelTweensFirst) LeanTween.cancel(gameObject);
        
        if (affectText) {
            RectTransform trans = null;
            if (text) {
                // Re-enabled here because a completion callback may have switched the component
                // off after an earlier pulse that ended invisible.
                text.enabled = true;
                text.color = targetColour;
                trans = text.rectTransform;
            }
            if (textMP) {
                textMP.enabled = true;
                textMP.color = targetColour;
                // If both text components exist, this overwrites trans, so the tween follows the
                // TextMeshPro one.
                trans = textMP.rectTransform;
            }
            // The tween runs on unscaled time, so the pulse still plays when Time.timeScale is
            // zero.
            if (trans != null) LeanTween.textColor(trans, !useOverrideColour ? backupColTxt : overrideColour, transitionTime).setRecursive(false).setOnComplete(CheckDisableText).setIgnoreTimeScale(true);
        }

        if (affectImage) {
            if (image) {
                image.enabled = true;
                image.color = targetColour;
                 LeanTween.color(image.rectTransform, !useOverrideColour ? backupColImg : overrideColour, transitionTime).setRecursive(false).setOnComplete(CheckDisableImage).setIgnoreTimeScale(true);
            }
        }
    }

    private void CheckDisableText() {
        if (!disableIfInvisible) return;
        if (text) {
            if (text.color.a == 0) text.enabled = false;
        }
        if (textMP) {
            if (textMP.color.a == 0) textMP.enabled = false;
        }

    }

    private void CheckDisableImage() {
        if (!disableIfInvisible) return;
        if (image.color.a == 0) image.enabled = false;
    }

    public void Reset(bool toOverride=false)
    {
        if (cancelTweensFirst) LeanTween.cancel(gameObject);
        
        if (affectText) {
            // Both text components share one backup colour, which is taken from the TextMeshPro
            // component when one exists.
            if (text) text.color = !toOverride ? backupColTxt : overrideColour;
            if (textMP) textMP.color = !toOverride ? backupColTxt : overrideColour;
        }

        if (affectImage) {
            if (image) image.color = !toOverride ? backupColImg : overrideColour;
        }
    }

    /// <summary>
    /// Components and backups are only fetched for flags that are set when this runs, so call it
    /// again after changing affectText, affectImage or a graphic's base colour.
    /// </summary>
    public void FetchOriginalCol()
    {
        if (affectText) {
            text = GetComponent<Text>();
            textMP = GetComponent<TextMeshProUGUI>();
            if (text) backupColTxt = text.color;
            if (textMP) 
            {
                backupColTxt = textMP.color;
            }
            else if (!text) {
                Debug.Log("no text objects found on " + gameObject.name);
            }
        }

        if (affectImage) {
            image = GetComponent<Image>();
            backupColImg = image.color;
        }
    }

}
