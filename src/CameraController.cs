// The game's own CameraController, re-created from its callers in src/ (not the original source).
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// Pans the galaxy map's view by sliding its scroll content: to a node (centred, within the
// content's bounds), to a position for a cutscene and back, and can block the player's scrolling.
public class CameraController : MonoBehaviour
{
    public RectTransform content;
    public ScrollRect scrollRect;
    public float panTime = 0.35f;

    Vector2 beforeCutscene;

    // panX/panY choose the axes to move; immediate jumps without the eased slide.
    public IEnumerator PanTo(GameObject target, bool panX, bool panY, bool immediate)
    {
        yield return StartCoroutine(Slide(Centre(target.transform.localPosition, panX, panY), immediate));
    }

    public IEnumerator CutscenePanTo(Vector2 pos)
    {
        beforeCutscene = content.anchoredPosition;
        yield return StartCoroutine(Slide(Centre(pos, true, false), false));
    }

    public IEnumerator CutscenePanBack()
    {
        yield return StartCoroutine(Slide(beforeCutscene, false));
    }

    public void ForceBlockInput(bool block)
    {
        scrollRect.enabled = !block;
    }

    // The content position that puts pos (in content space) in the middle of the view.
    Vector2 Centre(Vector2 pos, bool panX, bool panY)
    {
        Rect view = ((RectTransform)transform).rect;
        Vector2 p = content.anchoredPosition;
        if (panX) p.x = Mathf.Clamp(view.width * 0.5f - pos.x, Mathf.Min(0f, view.width - content.rect.width), 0f);
        if (panY) p.y = Mathf.Clamp(-pos.y, -Mathf.Max(0f, (content.rect.height - view.height) * 0.5f), Mathf.Max(0f, (content.rect.height - view.height) * 0.5f));
        return p;
    }

    IEnumerator Slide(Vector2 to, bool immediate)
    {
        Vector2 from = content.anchoredPosition;
        if (!immediate)
        {
            for (float t = 0f; t < panTime; t += Time.unscaledDeltaTime)
            {
                content.anchoredPosition = Vector2.Lerp(from, to, Mathf.SmoothStep(0f, 1f, t / panTime));
                yield return null;
            }
        }
        content.anchoredPosition = to;
    }
}
