/*
 * When forceiPhoneXDispaly is set, insets this object's RectTransform anchors by percentage
 * margins each time RenderRigManager raises RenderConfigChanged; otherwise the layout is left
 * alone.
 */
using UnityEngine;

public class ResizeUIForiPhoneX : MonoBehaviour
{
    public bool forceiPhoneXDispaly;
    [Header("iPhone X Screen Padding Percentages")]
    public float sides = 6, top = 2, bottom = 8;

    private void Awake()
    {
        // The handler is added here and removed in OnDestroy, for the object's whole lifetime.
        RenderRigManager.Event_RenderRigManager_RenderConfigChanged += Refresh;
    }

    private void OnDestroy()
    {
        RenderRigManager.Event_RenderRigManager_RenderConfigChanged -= Refresh;
    }

    private void Refresh()
    {
        if (forceiPhoneXDispaly)
        {
            SetPadding(sides, top, bottom);
        }
    }

    /// <summary>
    /// Percentages become anchor fractions: defaults 6, 2, 8 give anchorMin (0.06, 0.08) and
    /// anchorMax (0.94, 0.98).
    /// </summary>
    private void SetPadding(float sides, float top, float bottom)
    {
        RectTransform rt = GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(sides / 100, bottom / 100);
        rt.anchorMax = new Vector2(1 - (sides / 100), 1 - (top / 100));
    }
}
