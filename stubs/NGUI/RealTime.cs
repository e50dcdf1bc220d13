// Stand-in for NGUI's RealTime clock (plain re-implementation for the host; not NGUI's code).
using UnityEngine;

public static class RealTime
{
    public static float time => Time.unscaledTime;
    public static float deltaTime => Time.unscaledDeltaTime;
}
