// Stand-in for CUL.UI's UINavigationController (plain re-implementation for the host; not CUL's code).
using System.Collections.Generic;
using UnityEngine;

namespace CUL.UI
{
    // Finds the UIViews under it at Awake (by GameObject name) and navigates between them by name:
    // a stack of pushed views, of which the top one is shown, plus persistent views that stay shown
    // whatever the stack does (the scene's own ones enabled again after each navigation). Views keep
    // the active state the scene gave them until navigated.
    public class UINavigationController : MonoBehaviour
    {
        public static UINavigationController Instance { get; private set; }

        public Dictionary<string, UIView> CachedUIViews { get; } = new Dictionary<string, UIView>();

        // The scene's persistent views (inspector): kept over the stack, and enabled again each time
        // a pushed or uncovered view has activated, so that they match it in OnEnable.
        public List<string> persistentViews = new List<string>();

        readonly List<string> stack = new List<string>();
        readonly HashSet<string> persistent = new HashSet<string>();

        void Awake()
        {
            Instance = this;
            persistent.UnionWith(persistentViews);
            foreach (UIView v in GetComponentsInChildren<UIView>(true))
            {
                CachedUIViews[v.name] = v;
                v.shown = v.gameObject.activeSelf;
                v.SetControllersActive(v.shown);
            }
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        string Top => stack.Count > 0 ? stack[stack.Count - 1] : null;

        void HideUnlessKept(string viewName)
        {
            if (viewName != null && viewName != Top && !persistent.Contains(viewName))
                CachedUIViews[viewName].Hide();
        }

        // Shows the named view on top of the stack and hides the one it covers.
        public void PushView(string viewName)
        {
            string covered = Top;
            stack.Remove(viewName);
            stack.Add(viewName);
            HideUnlessKept(covered);
            CachedUIViews[viewName].Show();
        }

        internal void ViewDidShow(UIView view)
        {
            if (view.name != Top) return;
            foreach (string name in persistentViews)
            {
                GameObject go = CachedUIViews[name].gameObject;
                if (!go.activeSelf) continue;
                go.SetActive(false);
                go.SetActive(true);
            }
        }

        public void AddPersistent(string viewName, bool show)
        {
            persistent.Add(viewName);
            if (show) CachedUIViews[viewName].Show();
        }

        public void RemovePersistent(string viewName)
        {
            persistent.Remove(viewName);
            HideUnlessKept(viewName);
        }
    }
}
