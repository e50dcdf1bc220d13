// Stand-in for Unity's UnityEngine.Debug, Gizmos and GUILayout (plain re-implementation for the host; not Unity's code).
// Debug prints to StandIn.Engine.Output, prefixed with the simulated time: "[12.345] message".
// Drawing (DrawLine, Gizmos, GUILayout) does nothing.
using System;
using System.Globalization;
using StandIn;

namespace UnityEngine
{
    public static class Debug
    {
        static void Write(string prefix, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Engine.Output?.Invoke("[" + Engine.unscaledTime.ToString("0.000", CultureInfo.InvariantCulture) + "] " + prefix + text);
        }

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) { Engine.ExceptionCount++; Write("Exception: ", Describe(exception)); }
        public static void LogException(Exception exception, Object context) => LogException(exception);

        // The exception and its stack, less the reflection frames of the message call.
        static string Describe(Exception e)
        {
            var lines = new System.Collections.Generic.List<string>();
            foreach (string l in e.ToString().Split('\n'))
                if (!l.Contains("System.Reflection.") && !l.Contains("InvokeStub_")) lines.Add(l.TrimEnd('\r'));
            return string.Join("\n", lines);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawIcon(Vector3 center, string name) { }
        public static void DrawMesh(Mesh mesh) { }
    }

    public static class GUILayout
    {
        public static void BeginVertical(string style) { }
        public static void EndVertical() { }
        public static void Box(string text) { }
        public static void Label(string text) { }
    }
}
