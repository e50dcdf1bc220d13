// Stand-in plumbing for the Stan's Assets services (host/test settings and the "server" data kept in a file; not part of the plugin).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace StandIn
{
    // Settings the host or a test may change, and the scores/achievements the stand-in services keep.
    // Nothing here is a real account and nothing goes over the network: the boards (one row per
    // player and board) and the achievement progress are kept in the JSON file named by the
    // environment variable GAMESERVICES_PATH, by default the PlayerPrefs file's name with
    // ".gameservices.json" for ".json" beside it, as the platform's server keeps them between runs.
    // Read on first use after a start, written on every change. Other players are rows of that file.
    public static class GameServices
    {
        public static bool ConnectSucceeds = true;
        public static string PlayerId = "local";
        public static string PlayerName = "Player";
        public static readonly HashSet<string> LargerIsBetter = new HashSet<string>();
        // Answer of the Android rate popup; null = the popup stays open and never answers.
        public static AndroidDialogResult? RateUsAnswer;
        public static string PackageName = "";

        // One score row of the file: {"board": "LB0", "id": "rival1", "name": "Ada", "score": 21500}
        sealed class Row
        {
            public string board { get; set; }
            public string id { get; set; }
            public string name { get; set; }
            public long score { get; set; }
        }

        sealed class Data
        {
            public List<Row> scores { get; set; } = new List<Row>();
            public Dictionary<string, float> achievements { get; set; } = new Dictionary<string, float>();
        }

        static Dictionary<string, UM_Leaderboard> boards;
        static Dictionary<string, float> achievements;

        public static string DataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAMESERVICES_PATH");
                if (!string.IsNullOrEmpty(path)) return path;
                string prefs = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH");
                return Path.ChangeExtension(string.IsNullOrEmpty(prefs) ? "playerprefs.json" : prefs, ".gameservices.json");
            }
        }

        internal static Dictionary<string, float> AchievementProgress { get { Load(); return achievements; } }

        internal static UM_Leaderboard Board(string id)
        {
            Load();
            if (!boards.TryGetValue(id, out var lb))
            {
                lb = new UM_Leaderboard(id);
                boards[id] = lb;
            }
            return lb;
        }

        static void Load()
        {
            if (boards != null) return;
            boards = new Dictionary<string, UM_Leaderboard>();
            achievements = new Dictionary<string, float>();
            string path = DataPath;
            if (!File.Exists(path)) return;
            Data data = JsonSerializer.Deserialize<Data>(File.ReadAllText(path)) ?? new Data();
            foreach (Row r in data.scores) Board(r.board).Store(r.id, r.name, r.score);
            foreach (var a in data.achievements) achievements[a.Key] = a.Value;
            Debug.Log("GameServices: " + data.scores.Count + " scores and " + achievements.Count + " achievements read from " + path);
        }

        // Writes the file: one score row a line, in the order the scores were reached.
        internal static void Save()
        {
            Load();
            var rows = boards.Values.SelectMany(b => b.Entries.Select(e => (e.order, row: JsonSerializer.Serialize(new Row
            {
                board = b.Id, id = e.Player.PlayerId, name = e.Player.Name, score = e.LongScore,
            })))).OrderBy(r => r.order).Select(r => r.row);
            string path = DataPath;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, "{\"scores\": [\n" + string.Join(",\n", rows) + "\n],\n\"achievements\": "
                + JsonSerializer.Serialize(achievements) + "}\n");
        }

        // Forgets what was read, so the next start reads the file again.
        internal static void Unload() { boards = null; achievements = null; }

        // A fresh process with the default settings: the data is read again from the file. The
        // plugin's static event subscribers are dropped by the host's boot (Boot.RegisterScenes), and
        // the connection state belongs to the UM_GameServiceManager object, which StandIn.Engine.Reset
        // removes.
        public static void Reset()
        {
            Unload();
            LargerIsBetter.Clear();
            ConnectSucceeds = true;
            PlayerId = "local";
            PlayerName = "Player";
            RateUsAnswer = null;
            PackageName = "";
        }
    }
}
