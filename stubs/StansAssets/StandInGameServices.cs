// Stand-in plumbing for the Stan's Assets services (host/test settings and the in-memory "server" data; not part of the plugin).
using System.Collections.Generic;

namespace StandIn
{
    // Settings the host or a test may change, and the scores/achievements the stand-in services keep.
    // Nothing here is a real account and nothing goes over the network.
    public static class GameServices
    {
        public static bool ConnectSucceeds = true;
        public static string PlayerId = "local";
        public static string PlayerName = "Player";
        public static readonly HashSet<string> LargerIsBetter = new HashSet<string>();
        // Answer of the Android rate popup; null = the popup stays open and never answers.
        public static AndroidDialogResult? RateUsAnswer;
        public static string PackageName = "";

        static readonly Dictionary<string, UM_Leaderboard> boards = new Dictionary<string, UM_Leaderboard>();
        internal static readonly Dictionary<string, float> achievementProgress = new Dictionary<string, float>();

        internal static UM_Leaderboard Board(string id)
        {
            if (!boards.TryGetValue(id, out var lb))
            {
                lb = new UM_Leaderboard(id);
                boards[id] = lb;
            }
            return lb;
        }

        // Puts another player's score on a leaderboard, so ranks have someone to compare with.
        public static void SeedScore(string leaderboardId, string playerId, string playerName, long score)
        {
            Board(leaderboardId).Store(playerId, playerName, score);
        }

        // A fresh install in a fresh process: forgets all scores and achievement progress, restores
        // the default settings and drops the plugin's static event subscribers. The connection
        // state belongs to the UM_GameServiceManager object, which StandIn.Engine.Reset removes.
        public static void Reset()
        {
            UM_GameServiceManager.ClearEvents();
            AndroidAppInfoLoader.ClearEvents();
            boards.Clear();
            achievementProgress.Clear();
            LargerIsBetter.Clear();
            ConnectSucceeds = true;
            PlayerId = "local";
            PlayerName = "Player";
            RateUsAnswer = null;
            PackageName = "";
        }
    }
}
