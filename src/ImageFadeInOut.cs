/*
 * Fades an Image between zero and its original alpha through the alpha property. That property
 * scales origCol's alpha and disables the Image at zero. Fade restarts FadeCo as a coroutine,
 * which steps on unscaled time over transitionTime and can deactivate the GameObject once hidden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/* Basically, fade in or out the image's alpha. */

public class ImageFadeInOut : MonoBehaviour
{
    private Image image;
    private Color origCol;

    public float transitionTime = 0.1f;
    public bool disableOnInvisible;

    private bool visible = true;

    private float _alpha = 1;
    private float alpha
    {
        get
        {
            return _alpha;
        }
        set
        {
            // Clamped to 0–1; e.g. an original alpha of 0.8 with a factor of 0.5 gives an Image
            // alpha of 0.4.
            _alpha = Mathf.Clamp01(value);
            if (image) {
                image.color = origCol.OverrideAlpha(origCol.a * _alpha);
                image.enabled = _alpha != 0;
            }
        }
    }

    const float threshold = 0.95f;

    bool working;
    void Awake()
    {
        image = GetComponent<Image>();
        FetchOriginalCol();
        visible = image.enabled;
        alpha = visible ? 1 : 0;
    }

    public void Fade(bool show, bool force=false)
    {
        if (!force && visible == show) return;
        // The GameObject is activated first because coroutines cannot start on an inactive object.
        gameObject.SetActive(true);
        StopAllCoroutines();
        // The stopped coroutine never reached its own reset of working, so a new FadeCo would
        // otherwise wait forever.
        working = false;
        StartCoroutine(FadeCo(show, force));
    }

    public IEnumerator FadeCo (bool show, bool force=false)
    {
        if (!force && visible == show) yield break;
        visible = show;
        // force restarts the fade from the opposite end, e.g. showing from fully transparent.
        if (force) alpha = visible? 0 : 1;
        while (working)
        {
            yield return null;
        }
        working = true;
        // remaining is the share of the fade still to travel, so a fade starting from halfway
        // takes half of transitionTime.
        float remaining = !visible ? alpha : 1-alpha;
        while (remaining >= 0 && transitionTime > 0)
        {
            remaining -= Time.unscaledDeltaTime / transitionTime;
            alpha = !visible ? remaining : 1 - remaining;
            yield return null;
        }
        alpha = visible ? 1 : 0;
        working = false;
        if (disableOnInvisible) gameObject.SetActive(visible);
    }

    public void FetchOriginalCol()
    {
        origCol = image.color;
    }

    public void SetOriginalCol(Color c)
    {
        origCol = c;
    }
}
