// The editor's part: small helpers for laying out UI objects in code, as a scene file would hold them.
using System;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static class FrontEndUi
    {
        // A UI object (RectTransform) under parent, stretched over it unless placed otherwise.
        public static GameObject Node(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            var rt = (RectTransform)go.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        // A UI object anchored to its parent's left-middle point, at pos (x from the left edge).
        public static GameObject Placed(string name, Transform parent, Vector2 pos, Vector2 size, params Type[] components)
        {
            GameObject go = Node(name, parent, components);
            var rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            rt.anchoredPosition = pos;
            return go;
        }

        public static TextMeshProUGUI Label(string name, Transform parent, string text)
        {
            var t = Node(name, parent).AddComponent<TextMeshProUGUI>();
            t.text = text;
            return t;
        }

        // A button with an image and a "Text" label, its onClick wired as the inspector would.
        public static Button Button(string name, Transform parent, string label, UnityAction onClick)
        {
            GameObject go = Node(name, parent, typeof(Image));
            var b = go.AddComponent<Button>();
            Label("Text", go.transform, label);
            if (onClick != null) b.onClick.AddPersistentListener(onClick);
            return b;
        }

        public static Button Button<T>(string name, Transform parent, string label, UnityAction<T> onClick, T argument)
        {
            Button b = Button(name, parent, label, null);
            b.onClick.AddPersistentListener(onClick, argument);
            return b;
        }

        public static AnimationCurve Curve(params float[] timeValuePairs)
        {
            var keys = new Keyframe[timeValuePairs.Length / 2];
            for (int i = 0; i < keys.Length; i++) keys[i] = new Keyframe(timeValuePairs[2 * i], timeValuePairs[2 * i + 1]);
            return new AnimationCurve(keys);
        }

        public static Sprite Sprite(string name) => new Sprite { name = name };

        public static Sprite[] Sprites(string name, int count)
        {
            var s = new Sprite[count];
            for (int i = 0; i < count; i++) s[i] = Sprite(name + i);
            return s;
        }

        // An inspector field the component keeps private ([SerializeField]).
        public static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
    }
}
