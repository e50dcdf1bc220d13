// Stand-in for Unity's UnityEngine.Application, RuntimePlatform, Screen, Resolution, QualitySettings and LayerMask
// (plain re-implementation for the host; not Unity's code). Plain values; nothing is opened or drawn.
using System.Collections.Generic;
using System.IO;
using StandIn;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17,
    }

    public static class Application
    {
        public static bool isPlaying => true;
        /// <summary>
        /// This is always false here, whereas Unity reports true when running inside the editor.
        /// </summary>
        public static bool isEditor => false;
        public static RuntimePlatform platform => Engine.Platform;
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath
        {
            get
            {
                // Unlike Unity's fixed per-platform folder, this is a "persistent" folder under
                // the working directory, created on each read.
                string p = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        internal static void ResetState() { targetFrameRate = -1; }

        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        public static void CaptureScreenshot(string filename, int superSize)
        {
            string file = Path.Combine(persistentDataPath, filename);
            Debug.Log("CaptureScreenshot: " + file + " (" + Screen.width * superSize + "x" + Screen.height * superSize + ", placeholder)");
            // This writes an empty file, where Unity writes a PNG image of the screen.
            File.WriteAllBytes(file, new byte[0]);
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi => 320f;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }

        internal static void ResetState() { width = 1920; height = 1080; }
    }

    public static class QualitySettings
    {
        static int level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
        internal static void ResetState() { level = 0; }
    }

    public struct LayerMask
    {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
            { "TrackGeometry", 8 }, { "TrackLines", 9 }, { "LevelObject", 10 },
        };

        public static int NameToLayer(string layerName) => layers.TryGetValue(layerName, out int l) ? l : -1;
    }
}
