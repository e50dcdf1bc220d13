/*
 * Alternates an Image between its original colour and a copy whose alpha is scaled by
 * flickerAlphaMultiplier. It flips on frames whose frame count is a multiple of flickerInterval.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageFlicker : MonoBehaviour
{
    private Image image;
    private Color origCol;

    public float flickerAlphaMultiplier = 0.5f;
    public int flickerInterval = 1;

    private bool flicker;

    void Awake()
    {
        image = GetComponent<Image>();
        FetchOriginalCol();
    }

    void Update()
    {
        // With flickerInterval 2, each state lasts two frames.
        if (Time.frameCount % flickerInterval == 0) {
            Set(!flicker);
        }
    }

    private void Set(bool dimmed)
    {
        flicker = dimmed;
        if (flicker) {
            image.color = origCol.OverrideAlpha(origCol.a * flickerAlphaMultiplier);
        }
        else {
            image.color = origCol;
        }
    }

    public void FetchOriginalCol()
    {
        origCol = image.color;
    }

    /// <summary>
    /// Set this after recolouring the Image elsewhere, or the next flip restores the old colour.
    /// </summary>
    public void SetOriginalCol(Color c)
    {
        origCol = c;
    }
}
