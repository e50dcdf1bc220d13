// Stand-in for Unity's UnityEngine.Time (plain re-implementation for the host; not Unity's code).
// Simulated and deterministic: each frame is 1/60 s of unscaled time; inside FixedUpdate, time and
// deltaTime are the fixed-step values, as in Unity.
using StandIn;

namespace UnityEngine
{
    public static class Time
    {
        public static float time => (float)(Engine.inFixed ? Engine.fixedTime : Engine.time);
        public static float deltaTime => Engine.inFixed ? Engine.fixedDeltaTime : (float)Engine.deltaTime;
        public static float unscaledTime => (float)Engine.unscaledTime;
        public static float unscaledDeltaTime => (float)Engine.unscaledDeltaTime;
        public static float realtimeSinceStartup => (float)Engine.unscaledTime;
        public static float fixedDeltaTime { get => Engine.fixedDeltaTime; set => Engine.fixedDeltaTime = Mathf.Max(value, 0.0001f); }
        public static int frameCount => Engine.frameCount;

        public static float timeScale
        {
            get => Engine.timeScale;
            set
            {
                if (value < 0f) { Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); return; }
                Engine.timeScale = value;
            }
        }
    }
}
