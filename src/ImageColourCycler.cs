/*
 * Colours an Image from a gradient. The playhead runs from 0 to 1 and advances by unscaled time
 * times playbackSpeed, so one loop takes 1/playbackSpeed seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageColourCycler : MonoBehaviour
{
    public Gradient grad;
    [Range(0, 1f)] public float offset;
    public bool resetOnEnable;

    [Header("Animation driven...")]
    public float playbackSpeed = 1f;

    private Image image;
    private float playhead;

    void Awake()
    {
        image = GetComponent<Image>();
        Reset();
    }

    void OnEnable()
    {
        if (resetOnEnable) Reset();
    }

    public void Reset()
    {
        // Restarts from offset, so an offset of 0.5 begins halfway along the gradient.
        playhead = offset;
        UpdateColor();
    }

    void Update()
    {
        playhead = (playhead + Time.unscaledDeltaTime * playbackSpeed) % 1f;
        UpdateColor();
    }

    private void UpdateColor()
    {
        if (image != null) {
            image.color = grad.Evaluate(playhead);
        }
    }
}
