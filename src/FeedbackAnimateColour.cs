/*
 * While enabled, loops the Image colour from its Start colour toward targetCol over cycleTime
 * seconds, shaped by the curve and unaffected by time scale; disabling cancels the tween.
 */
using UnityEngine;
using UnityEngine.UI;

public class FeedbackAnimateColour : MonoBehaviour
{
    public Color targetCol = Color.white;
    public float cycleTime = 1;
    public AnimationCurve curve;

    Color startCol;
    Image image;

    void Start()
    {
        image = GetComponent<Image>();
        startCol = image.color;
    }

    void OnEnable()
    {
        StartTween();
    }

    void OnDisable()
    {
        StopTween();
    }

    void StartTween()
    {
        // setLoopClamp restarts each cycle from 0, so the colour snaps back to startCol rather
        // than ping-ponging.
        LeanTween
            .value(this.gameObject, 0, 1, cycleTime)
            .setEase(curve)
            .setLoopClamp()
            .setIgnoreTimeScale(true)
            .setOnUpdate((float v) => { SetCol(v); return; });
    }

    void SetCol(float t)
    {
        image.color = Color.Lerp(startCol, targetCol, t);
    }

    void StopTween()
    {
        LeanTween.cancel(this.gameObject);
    }
}
