/*
 * Each frame while active, tints this object's Image to the target Image's colour multiplied by
 * multiplier.
 */
using UnityEngine;
using UnityEngine.UI;

public class CopyColour : MonoBehaviour
{
    public Image target;
    public Color multiplier = new Color(1,1,1,1);
    private Image image;

    void Awake()
    {
        image = GetComponent<Image>();
        if (!image) {
            Debug.LogWarning("Image not found.");
        }
    }

    void Update()
    {
        if (this.gameObject.activeInHierarchy) {
            // A white multiplier copies the colour unchanged.
            image.color = (target.color * multiplier);
        }
    }
}
