/*
 * Swaps the colour of a Text, an Image or both on this object to targetColour and back, as the
 * affect flags choose; FetchOriginalCol captures the originals in Awake and Reset restores them.
 */
using UnityEngine;
using UnityEngine.UI;

public class FeedbackHighlight : MonoBehaviour {

    [Header("Affect what?")]
    public bool affectText;
    public bool affectImage;

    Text text;
    Color backupColTxt;

    Image image;
    Color backupColImg;

    [Space(20f)]
    [Header("Highlight")]
    public Color targetColour = Color.white;

    void Awake () {
        FetchOriginalCol();
    }

    public void Highlight(bool highlight = true)
    {
        if (!highlight)
        {
            Reset();
            return;
        }

        // These checks skip a component whose flag was turned on after FetchOriginalCol ran.
        if (affectText && text)
        {
            text.color = targetColour;
        }
        if (affectImage && image)
        {
            image.color = targetColour;
        }
    }

    public void Reset(bool toOverride = false)
    {
        if (affectText && text)
        {
            text.color = backupColTxt;
        }
        if (affectImage && image)
        {
            image.color = backupColImg;
        }
    }

    /// <summary>
    /// Calling this again re-captures the current colours as the ones Reset restores, so calling it
    /// mid-highlight would store targetColour.
    /// </summary>
    public void FetchOriginalCol()
    {
        if (affectText)
        {
            text = GetComponent<Text>();
            backupColTxt = text.color;
        }
        if (affectImage)
        {
            image = GetComponent<Image>();
            backupColImg = image.color;
        }
    }
}
