// The editor's part for the game services: the app id and the leaderboards' setup on the stand-in service, and the
// leaderboard list prefab (LBContent) that the map popup and the racing HUD clone.
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using static Host.FrontEndUi;

namespace Host
{
    public static class Services
    {
        // The Android package name in the player settings, which the rate popup's store link ends with
        // (the scripts name none; a placeholder under the reserved example domain).
        public const string AppId = "com.example.racer";

        // As the boards are set up on the store consoles: a board sorts larger scores first when its
        // challenge's race format ranks them so (GameServicesManager uses the ids "LB0".."LB9").
        public static void Configure()
        {
            GameServices.PackageName = AppId;
            foreach (Google2u.ChallengesRow row in Google2u.Challenges.Instance.Rows)
                if (row._Leaderboard >= 0 && ChallengeManager.GetRaceFormatScoreOrder((ChallengeManager.RaceFormat)row._RaceFormat) == ChallengeManager.ScoreOrdering.LargerIsBetter)
                    GameServices.LargerIsBetter.Add("LB" + row._Leaderboard);
        }

        // LBContent: NotConnected and NoScores messages, the inactive Entry row template
        // (Rank, Name, Score, Player highlight) and the Entries list the rows go into.
        public static GameObject LBContentPrefab()
        {
            return Prefabs.Build("LBContent", p =>
            {
                p.AddComponent<RectTransform>();
                var lb = p.AddComponent<LBContentController>();
                lb.notConnected = Label("NotConnected", p.transform, "Sign in to see the leaderboard").gameObject;
                lb.noScores = Label("NoScores", p.transform, "No scores yet").gameObject;
                lb.entryContainer = Node("Entries", p.transform).transform;

                GameObject entry = Node("Entry", p.transform);
                Label("Rank", entry.transform, "");
                Label("Name", entry.transform, "");
                Label("Score", entry.transform, "");
                Node("Player", entry.transform, typeof(Image));
                entry.SetActive(false);
                lb.entryRef = entry;
            });
        }
    }
}
