// Stand-in for CUL.UI's ScreenFadeUIView (plain re-implementation for the host; not CUL's code).
using System.Collections;
using UnityEngine;

namespace CUL.UI
{
    // A UIView that fades its CanvasGroup in on Show and out on Hide (unscaled time), and waits
    // delayAfterFadeOut before it deactivates.
    public class ScreenFadeUIView : UIView
    {
        public float fadeTime = 0.3f;
        public bool useCustomFadeTime;
        public float customFadeTime;
        public float delayAfterFadeOut;

        float FadeTime => useCustomFadeTime ? customFadeTime : fadeTime;

        CanvasGroup Group
        {
            get
            {
                var g = GetComponent<CanvasGroup>();
                return g != null ? g : gameObject.AddComponent<CanvasGroup>();
            }
        }

        protected override IEnumerator TransitionIn()
        {
            CanvasGroup g = Group;
            return Fade(g, g.alpha >= 1f ? 0f : g.alpha, 1f, FadeTime);
        }

        protected override IEnumerator TransitionOut()
        {
            CanvasGroup g = Group;
            IEnumerator fade = Fade(g, g.alpha, 0f, FadeTime);
            while (fade.MoveNext()) yield return fade.Current;
            if (delayAfterFadeOut > 0f) yield return new WaitForSecondsRealtime(delayAfterFadeOut);
        }

        static IEnumerator Fade(CanvasGroup g, float from, float to, float time)
        {
            for (float t = 0f; t < time; t += Time.unscaledDeltaTime)
            {
                g.alpha = Mathf.Lerp(from, to, t / time);
                yield return null;
            }
            g.alpha = to;
        }
    }
}
