// Stand-in plumbing (not in Unity): the host's pointer, delivering UnityEngine.EventSystems pointer events
// the way Unity's EventSystem would (plain re-implementation for the host; not Unity's code).
// Down, Click and Enter must reach the object: it is active in hierarchy, no enabled CanvasGroup up the
// chain has blocksRaycasts off (up to one that ignores parent groups, or a canvas with override sorting),
// and the nearest GraphicRaycaster above it (if any) is enabled. Down, Up and Click go to the object or,
// if it has no handler, to its nearest ancestor that has one; Enter and Exit go to the object and each
// of its ancestors. Only enabled components on active objects receive events.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace StandIn
{
    public static class Pointer
    {
        // Why the last call reached nothing (null when it did).
        public static string LastReason { get; private set; }

        public static bool Down(GameObject go) => ToFirst<IPointerDownHandler>(go, true, (h, e) => h.OnPointerDown(e));

        public static bool Up(GameObject go) => ToFirst<IPointerUpHandler>(go, false, (h, e) => h.OnPointerUp(e));

        public static bool Enter(GameObject go) => ToChain<IPointerEnterHandler>(go, true, (h, e) => h.OnPointerEnter(e));

        public static bool Exit(GameObject go) => ToChain<IPointerExitHandler>(go, false, (h, e) => h.OnPointerExit(e));

        // True when the click reached a handler that took it: for a Button, one that is active,
        // enabled and interactable (so its onClick ran).
        public static bool Click(GameObject go)
        {
            string why = Reach(go, true);
            if (why == null)
            {
                GameObject owner = Owner<IPointerClickHandler>(go);
                if (owner == null) why = go.name + " has no click handler";
                else
                {
                    bool taken = false;
                    var e = NewEvent();
                    foreach (IPointerClickHandler h in Handlers<IPointerClickHandler>(owner))
                    {
                        if (!(h is Selectable s) || (s.IsActive() && s.IsInteractable())) taken = true;
                        h.OnPointerClick(e);
                    }
                    if (!taken) why = owner.name + " is not interactable";
                }
            }
            LastReason = why;
            return why == null;
        }

        static PointerEventData NewEvent() => new PointerEventData(EventSystem.current);

        static bool ToFirst<T>(GameObject go, bool raycast, Action<T, PointerEventData> send) where T : class, IEventSystemHandler
        {
            string why = Reach(go, raycast);
            if (why == null)
            {
                GameObject owner = Owner<T>(go);
                if (owner == null) why = go.name + " has no " + typeof(T).Name;
                else
                {
                    var e = NewEvent();
                    foreach (T h in Handlers<T>(owner)) send(h, e);
                }
            }
            LastReason = why;
            return why == null;
        }

        static bool ToChain<T>(GameObject go, bool raycast, Action<T, PointerEventData> send) where T : class, IEventSystemHandler
        {
            string why = Reach(go, raycast);
            bool any = false;
            if (why == null)
            {
                var e = NewEvent();
                for (Transform t = go.transform; t != null; t = t.parent)
                    foreach (T h in Handlers<T>(t.gameObject)) { send(h, e); any = true; }
                if (!any) why = go.name + " has no " + typeof(T).Name;
            }
            LastReason = why;
            return any;
        }

        // Null when a pointer at this object would hit it; otherwise the reason it would not.
        static string Reach(GameObject go, bool raycast)
        {
            if (go == null) return "no object";
            if (!go.activeInHierarchy) return go.name + " is inactive";
            if (!raycast) return null;
            bool groupsDone = false;
            for (Transform t = go.transform; t != null && !groupsDone; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.blocksRaycasts) return go.name + " is under " + t.gameObject.name + " whose CanvasGroup does not block raycasts";
                    if (g.ignoreParentGroups) groupsDone = true;
                }
                Canvas c = t.GetComponent<Canvas>();
                if (c != null && c.overrideSorting) groupsDone = true;
            }
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                GraphicRaycaster r = t.GetComponent<GraphicRaycaster>();
                if (r == null) continue;
                if (!r.enabled) return go.name + " is under " + t.gameObject.name + " whose GraphicRaycaster is disabled";
                break;
            }
            return null;
        }

        static GameObject Owner<T>(GameObject go) where T : class
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }

        static List<T> Handlers<T>(GameObject go) where T : class
        {
            var list = new List<T>();
            if (!go.activeInHierarchy) return list;
            foreach (Component c in go.GetComponents<Component>())
            {
                if (!(c is T h)) continue;
                if (c is Behaviour b && !b.enabled) continue;
                list.Add(h);
            }
            return list;
        }
    }
}
