// Stand-in for Unity's UnityEngine.PlayerPrefs (plain re-implementation for the host; not Unity's code).
// Kept in a JSON file: the path comes from the environment variable PLAYERPREFS_PATH, default
// "playerprefs.json" in the working folder. Loaded on first use; written on every change and on Save().
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> Int { get; set; } = new Dictionary<string, int>();
            /// <summary>
            /// Float entries are only read from the file, checked by HasKey and cleared by the
            /// setters; this stub has no SetFloat, GetFloat, DeleteKey or DeleteAll, all of which
            /// Unity's PlayerPrefs has.
            /// </summary>
            public Dictionary<string, float> Float { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> String { get; set; } = new Dictionary<string, string>();
        }

        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            WriteIndented = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        };
        static Store store;
        static string path;

        internal static void ResetCache() { store = null; path = null; }

        static Store Data
        {
            get
            {
                if (store != null) return store;
                path = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH");
                if (string.IsNullOrEmpty(path)) path = "playerprefs.json";
                store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path), options) ?? new Store() : new Store();
                return store;
            }
        }

        static void Write()
        {
            string json = JsonSerializer.Serialize(Data, options);
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            string tmp = path + ".tmp";
            File.WriteAllText(tmp, json);
            File.Move(tmp, path, true);
        }

        static void Remove(string key) { Data.Int.Remove(key); Data.Float.Remove(key); Data.String.Remove(key); }

        public static void SetInt(string key, int value) { Remove(key); Data.Int[key] = value; Write(); }
        public static void SetString(string key, string value) { Remove(key); Data.String[key] = value ?? ""; Write(); }
        public static int GetInt(string key, int defaultValue = 0) => Data.Int.TryGetValue(key, out int v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.String.TryGetValue(key, out string v) ? v : defaultValue;
        public static bool HasKey(string key) => Data.Int.ContainsKey(key) || Data.Float.ContainsKey(key) || Data.String.ContainsKey(key);
        public static void Save() => Write();
    }
}
