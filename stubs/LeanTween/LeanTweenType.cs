// Stand-in for LeanTween's LeanTweenType enum (plain re-implementation for the host; not LeanTween's code).
public enum LeanTweenType
{
    linear,
    easeOutQuad,
    easeOutCubic,
    easeOutQuint,
    easeOutSine,
    easeOutExpo,
    easeOutBack,
    easeInCubic,
    easeInExpo,
    easeInBack,
    easeInOutSine,
}
