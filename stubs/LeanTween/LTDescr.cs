// Stand-in for LeanTween's LTDescr tween descriptor (plain re-implementation for the host; not LeanTween's code).
using System;
using UnityEngine;

/// <summary>
/// Holds one tween's settings and progress. Ease gives a shaped curve only to the ten ease types it
/// lists. Any other LeanTween ease type, such as easeInQuad or easeOutBounce, moves linearly here,
/// whereas LeanTween gives each of them its own shape.
/// </summary>
public class LTDescr
{
    public int id { get; internal set; }

    internal GameObject target;
    internal bool hasTarget;
    internal float time;
    internal float passed;
    internal int createdFrame;
    internal bool started;
    internal bool done;
    internal bool ignoreTimeScale;
    internal bool loopClamp;
    internal bool recursive = true;
    internal LeanTweenType easeType = LeanTweenType.linear;
    internal AnimationCurve easeCurve;
    internal Action init;
    internal Action<float> apply;
    internal Action<float> onUpdateFloat;
    internal Action<Vector2> onUpdateVector2;
    internal Action onComplete;
    internal Action<object> onCompleteObject;
    internal object onCompleteParam;

    public LTDescr setEase(LeanTweenType easeType) { this.easeType = easeType; easeCurve = null; return this; }
    public LTDescr setEase(AnimationCurve curve) { easeCurve = curve; return this; }
    public LTDescr setIgnoreTimeScale(bool ignoreTimeScale) { this.ignoreTimeScale = ignoreTimeScale; return this; }
    public LTDescr setLoopClamp() { loopClamp = true; return this; }
    public LTDescr setRecursive(bool useRecursion) { recursive = useRecursion; return this; }
    public LTDescr setOnUpdate(Action<float> onUpdate) { onUpdateFloat = onUpdate; return this; }
    public LTDescr setOnUpdate(Action<Vector2> onUpdate) { onUpdateVector2 = onUpdate; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setOnComplete(Action<object> onComplete, object onCompleteParam = null)
    {
        onCompleteObject = onComplete;
        this.onCompleteParam = onCompleteParam;
        return this;
    }

    // Eased progress for a linear ratio in [0,1]; exactly 1 at the end unless a curve says otherwise.
    internal float Ease(float t)
    {
        if (easeCurve != null) return easeCurve.Evaluate(t);
        if (t >= 1f) return 1f;
        const float back = 1.70158f;
        switch (easeType)
        {
            case LeanTweenType.easeOutQuad: return 1f - (1f - t) * (1f - t);
            case LeanTweenType.easeOutCubic: { float u = 1f - t; return 1f - u * u * u; }
            case LeanTweenType.easeOutQuint: { float u = 1f - t; return 1f - u * u * u * u * u; }
            case LeanTweenType.easeOutSine: return Mathf.Sin(t * Mathf.PI * 0.5f);
            case LeanTweenType.easeOutExpo: return 1f - Mathf.Pow(2f, -10f * t);
            case LeanTweenType.easeOutBack: { float u = t - 1f; return 1f + (back + 1f) * u * u * u + back * u * u; }
            case LeanTweenType.easeInCubic: return t * t * t;
            case LeanTweenType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
            case LeanTweenType.easeInBack: return (back + 1f) * t * t * t - back * t * t;
            case LeanTweenType.easeInOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) * 0.5f;
            default: return t;
        }
    }
}
