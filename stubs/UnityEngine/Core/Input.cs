// Stand-in for Unity's UnityEngine.Input and KeyCode (plain re-implementation for the host; not Unity's code).
// Keys come from the host through StandIn.Keys (Press = down for the next frame and released after it,
// Hold, Release).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only some of Unity's key codes are defined here, each with Unity's number.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    /// <summary>
    /// Only GetKeyDown is offered; this stub has no GetKey, GetKeyUp or axes as Unity's Input does.
    /// </summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> wanted = new HashSet<KeyCode>(), once = new HashSet<KeyCode>();
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

        internal static void Press(KeyCode k) { wanted.Add(k); once.Add(k); }
        internal static void Hold(KeyCode k) { wanted.Add(k); once.Remove(k); }
        internal static void Release(KeyCode k) { wanted.Remove(k); once.Remove(k); }

        internal static void ResetState()
        {
            wanted.Clear(); once.Clear(); held.Clear(); down.Clear();
        }

        internal static void BeginFrame()
        {
            var now = new HashSet<KeyCode>(wanted);
            down = new HashSet<KeyCode>(now); down.ExceptWith(held);
            held = now;
            wanted.ExceptWith(once);
            once.Clear();
        }

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }
}
