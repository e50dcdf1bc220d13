// Stand-in for the LeanTween tween library (plain re-implementation for the host; not LeanTween's code).
// Tweens run on the frame loop through a hidden "~LeanTween" runner object; a tween first advances on
// the frame after it was made.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each frame, every live tween is stepped from one unbounded list, so any number of tweens can run
/// at once. LeanTween instead keeps a fixed pool of tween slots, sized through LeanTween.init, and
/// logs an error when that pool is full.
/// </summary>
public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static int lastId;
    static LeanTweenRunner runner;

    // A destroyed runner means the engine was reset: the old tweens belong to a world that is gone.
    static void CheckRunner(bool create)
    {
        if (runner != null) return;
        tweens.Clear();
        if (!create) return;
        var go = new GameObject("~LeanTween");
        UnityEngine.Object.DontDestroyOnLoad(go);
        runner = go.AddComponent<LeanTweenRunner>();
    }

    static LTDescr Add(GameObject target, float time, Action init, Action<float> apply)
    {
        CheckRunner(true);
        var d = new LTDescr
        {
            id = ++lastId,
            target = target,
            hasTarget = target != null,
            time = time,
            createdFrame = Time.frameCount,
            init = init,
            apply = apply,
        };
        tweens.Add(d);
        return d;
    }

    static float Lerp(float a, float b, float t) => t == 1f ? b : a + (b - a) * t;
    static Vector2 Lerp(Vector2 a, Vector2 b, float t) => t == 1f ? b : new Vector2(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t));
    static Vector3 Lerp(Vector3 a, Vector3 b, float t) => t == 1f ? b : new Vector3(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t), Lerp(a.z, b.z, t));
    static Color Lerp(Color a, Color b, float t) => t == 1f ? b : new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t));

    public static LTDescr value(float from, float to, float time) => value((GameObject)null, from, to, time);

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        LTDescr d = null;
        d = Add(gameObject, time, null, t => d.onUpdateFloat?.Invoke(Lerp(from, to, t)));
        return d;
    }

    public static LTDescr value(GameObject gameObject, Vector2 from, Vector2 to, float time)
    {
        LTDescr d = null;
        d = Add(gameObject, time, null, t => d.onUpdateVector2?.Invoke(Lerp(from, to, t)));
        return d;
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        Transform tr = gameObject.transform;
        Vector3 from = default;
        return Add(gameObject, time, () => from = tr.position, t => tr.position = Lerp(from, to, t));
    }

    public static LTDescr move(RectTransform rectTrans, Vector3 to, float time)
    {
        Vector3 from = default;
        return Add(rectTrans.gameObject, time, () => from = rectTrans.anchoredPosition3D, t => rectTrans.anchoredPosition3D = Lerp(from, to, t));
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        Transform tr = gameObject.transform;
        Vector3 from = default;
        return Add(gameObject, time, () => from = tr.localScale, t => tr.localScale = Lerp(from, to, t));
    }

    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time) => scale(rectTrans.gameObject, to, time);

    // Tints the object's renderers: a SpriteRenderer's colour, otherwise the material colour.
    public static LTDescr color(GameObject gameObject, Color to, float time)
    {
        LTDescr d = null;
        Renderer[] targets = null;
        Color from = default;
        d = Add(gameObject, time,
            () =>
            {
                targets = d.recursive ? gameObject.GetComponentsInChildren<Renderer>(true) : gameObject.GetComponents<Renderer>();
                if (targets.Length > 0) from = GetColor(targets[0]);
            },
            t =>
            {
                Color c = Lerp(from, to, t);
                foreach (Renderer r in targets)
                {
                    if (r == null) continue;
                    if (r is SpriteRenderer sr) sr.color = c;
                    else r.material.color = c;
                }
            });
        return d;
    }

    static Color GetColor(Renderer r) => r is SpriteRenderer sr ? sr.color : r.material.color;

    public static LTDescr color(RectTransform rectTrans, Color to, float time) => GraphicColor(rectTrans, to, time);

    // LeanTween drives UI Text here; the stand-in drives any UI Graphic, which takes in TextMeshProUGUI too.
    public static LTDescr textColor(RectTransform rectTrans, Color to, float time) => GraphicColor(rectTrans, to, time);

    static LTDescr GraphicColor(RectTransform rectTrans, Color to, float time)
    {
        LTDescr d = null;
        GameObject go = rectTrans.gameObject;
        Graphic[] targets = null;
        Color from = default;
        d = Add(go, time,
            () =>
            {
                targets = d.recursive ? go.GetComponentsInChildren<Graphic>(true) : go.GetComponents<Graphic>();
                if (targets.Length > 0) from = targets[0].color;
            },
            t =>
            {
                Color c = Lerp(from, to, t);
                foreach (Graphic g in targets)
                    if (g != null) g.color = c;
            });
        return d;
    }

    public static void cancel(GameObject gameObject)
    {
        CheckRunner(false);
        for (int i = tweens.Count - 1; i >= 0; i--)
        {
            if (tweens[i].target == gameObject && tweens[i].hasTarget)
            {
                tweens[i].done = true;
                tweens.RemoveAt(i);
            }
        }
    }

    public static void cancel(int uniqueId)
    {
        CheckRunner(false);
        int i = tweens.FindIndex(t => t.id == uniqueId);
        if (i < 0) return;
        tweens[i].done = true;
        tweens.RemoveAt(i);
    }

    public static bool isTweening(int uniqueId)
    {
        CheckRunner(false);
        return tweens.Exists(t => t.id == uniqueId);
    }

    internal static void Update()
    {
        int frame = Time.frameCount;
        foreach (LTDescr d in tweens.ToArray())
        {
            if (d.done || d.createdFrame == frame) continue;
            if (d.hasTarget && d.target == null)
            {
                Finish(d);
                continue;
            }
            try
            {
                Step(d);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    static void Step(LTDescr d)
    {
        if (!d.started)
        {
            d.started = true;
            d.init?.Invoke();
        }
        d.passed += d.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        bool end = d.passed >= d.time;
        float ratio = end || d.time <= 0f ? 1f : d.passed / d.time;
        d.apply(d.Ease(ratio));
        if (!end || d.done) return;
        if (d.loopClamp)
        {
            d.passed = d.time > 0f ? d.passed - d.time : 0f;
            return;
        }
        Finish(d);
        d.onComplete?.Invoke();
        d.onCompleteObject?.Invoke(d.onCompleteParam);
    }

    static void Finish(LTDescr d)
    {
        d.done = true;
        tweens.Remove(d);
    }
}

internal class LeanTweenRunner : MonoBehaviour
{
    void Update() => LeanTween.Update();
}
