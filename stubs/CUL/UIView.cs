// Stand-in for CUL.UI's UIView (plain re-implementation for the host; not CUL's code).
using System.Collections;
using UnityEngine;

namespace CUL.UI
{
    // The root of one screen. Show activates it, runs its transition in, then tells its controllers
    // ViewDidActivate and the navigation that it is shown; Hide tells them ViewWillDeactivate, runs
    // the transition out, deactivates it, then tells them ViewDidDeactivate.
    public class UIView : MonoBehaviour
    {
        internal bool shown;
        Coroutine transition;

        public void Show()
        {
            if (shown) return;
            shown = true;
            gameObject.SetActive(true);
            Run(ShowRoutine());
        }

        public void Hide()
        {
            if (!shown) return;
            shown = false;
            foreach (UIViewController c in GetComponents<UIViewController>())
            {
                c.IsActive = false;
                c.ViewWillDeactivate();
            }
            Run(HideRoutine());
        }

        protected virtual IEnumerator TransitionIn() { yield break; }
        protected virtual IEnumerator TransitionOut() { yield break; }

        internal void SetControllersActive(bool active)
        {
            foreach (UIViewController c in GetComponents<UIViewController>())
                c.IsActive = active;
        }

        // Runs at once up to the transition's first wait; an inactive view (one whose parent is
        // hidden) skips its transition.
        void Run(IEnumerator routine)
        {
            if (transition != null) StopCoroutine(transition);
            transition = null;
            if (isActiveAndEnabled) transition = StartCoroutine(routine);
            else while (routine.MoveNext()) { }
        }

        IEnumerator ShowRoutine()
        {
            if (isActiveAndEnabled)
            {
                IEnumerator t = TransitionIn();
                while (t.MoveNext()) yield return t.Current;
            }
            transition = null;
            foreach (UIViewController c in GetComponents<UIViewController>())
            {
                c.IsActive = true;
                c.ViewDidActivate();
            }
            if (UINavigationController.Instance) UINavigationController.Instance.ViewDidShow(this);
        }

        IEnumerator HideRoutine()
        {
            if (isActiveAndEnabled)
            {
                IEnumerator t = TransitionOut();
                while (t.MoveNext()) yield return t.Current;
            }
            transition = null;
            gameObject.SetActive(false);
            foreach (UIViewController c in GetComponents<UIViewController>())
                c.ViewDidDeactivate();
        }
    }
}
