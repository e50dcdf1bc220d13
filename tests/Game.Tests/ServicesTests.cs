/*
 * Checks the game's leaderboard, achievement and rate-prompt code against the host's GameServices,
 * whose state lives in a score file and in saved prefs. Start rebuilds the boot scene's managers
 * without the front end and returns the new GameServicesManager, and Connected adds the connection
 * step. Board writes the score file, so each test writes its board before it connects.
 * FreshInstall deletes the prefs and resets the service, and Dispose resets the service again
 * after every test. Results are read back through the manager, the achievement plugin's Singleton,
 * the JSON of the saved player settings and the log lines that Logged captures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using CUL.UI;
using Host;
using SA.Common.Pattern;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // Leaderboards, achievements and the rate-the-app prompt on the stand-in platform services.
    public class ServicesTests : HostTest
    {
        public ServicesTests() : base("services") { }

        // A fresh install on an empty service: no saved prefs, no scores.
        void FreshInstall()
        {
            // Without the prefs file, the next Start sees a first launch: no saved connection
            // setting and no suppressed prompt.
            if (File.Exists(prefs)) File.Delete(prefs);
            GameServices.Reset();
        }

        public override void Dispose()
        {
            // The service is reset after the base cleanup, so scores and unlocks from this test
            // are not seen by the next one, including tests that skip FreshInstall.
            base.Dispose();
            GameServices.Reset();
        }

        // A start of the game process: the boot scene's managers as host/Boot.cs builds them, after
        // Boot's own fresh-process setup (the plugin's achievement settings, the boards, the app id),
        // without the front end: GameManager is disabled (no Start), and skipFrontEnd lets
        // GameServicesManager apply the setting in Awake.
        static GameServicesManager Start()
        {
            // Engine.Reset clears the previous run, and the boot scenes are registered again
            // before ServicesTest is added beside them.
            Engine.Reset();
            Boot.RegisterScenes();
            Scenes.Register("ServicesTest", () =>
            {
                var gm = new GameObject("GameManager").AddComponent<GameManager>();
                gm.skipFrontEnd = true;
                gm.enabled = false;
                new GameObject("PlayerData").AddComponent<PlayerData>();
                new GameObject("StoryManager").AddComponent<StoryManager>();
                new GameObject("GameServicesManager").AddComponent<GameServicesManager>().pingAddress = "127.0.0.1";
                new GameObject("RatingsManager").AddComponent<RatingsManager>();
                var nav = new GameObject("Navigation", typeof(UINavigationController));
                // The credits view is an inactive child of Navigation, named by
                // GameManager.creditsView; the rate-prompt test's RequestCreditsUICallback runs in
                // this scene.
                var credits = new GameObject(GameManager.creditsView, typeof(UIView));
                credits.transform.SetParent(nav.transform);
                credits.SetActive(false);
            });
            SceneManager.LoadScene("ServicesTest");
            // One step runs the loaded scene's first frame before the instance is read.
            Engine.Step();
            return GameServicesManager.instance;
        }

        // The services' file as the platform's server holds it: one score row a line.
        static void Board(params string[] rows) =>
            File.WriteAllText(GameServices.DataPath, "{\"scores\": [\n" + string.Join(",\n", rows) + "\n]}");

        // What the popup's social button does while disconnected; the answer comes on the next frame.
        static GameServicesManager Connected()
        {
            GameServicesManager gsm = Start();
            gsm.AttemptConnection();
            Engine.Step();
            // The assertion stops the test here when connecting fails, so later failures are not
            // blamed on scores or achievements.
            Assert.True(gsm.IsServiceConnected);
            return gsm;
        }

        bool SavedSetting(string key)
        {
            using JsonDocument settings = JsonDocument.Parse(SavedPlayerSettings());
            // GetProperty throws when the key is missing and GetBoolean throws when the value is
            // not true or false, so an unsaved setting fails the test rather than reading as
            // false. The using declaration disposes the parsed document when the method returns.
            return settings.RootElement.GetProperty(key).GetBoolean();
        }

        static void Complete(int challenge, StoryManager.Chapter chapter)
        {
            // The chapter is stored before the completion, so whatever the completion sets off
            // runs with that chapter already in place. The trailing true records a finished race,
            // with one star and 20 seconds.
            StoryManager.StoryInfo info = PlayerData.instance.GetStoryData();
            info.chapter = chapter;
            PlayerData.instance.SetStoryData(info);
            PlayerData.instance.SetChallengeCompletion(challenge, 1, 20f, true);
        }

        static float Progress(GameServicesManager.Achievement a) =>
            Singleton<UM_GameServiceManager>.Instance.GetAchievementProgress("AC" + (int)a);

        // A galaxy-map node wired as the ChallengeControl prefab is, under a map whose unlock line
        // has passed it.
        static ChallengeControl MapNode(int challenge)
        {
            // Every object is created inactive and wired before anything is switched on. The line
            // and map are never activated, only referenced by the node.
            var line = new GameObject("UnlockLine", typeof(RectTransform));
            line.SetActive(false);
            line.AddComponent<UnlockLine>();
            var map = new GameObject("GalaxyUI");
            map.SetActive(false);
            var galaxy = map.AddComponent<GalaxyUIController>();
            galaxy.unlockLineRef = line;

            var node = new GameObject("Node", typeof(RectTransform), typeof(CanvasGroup));
            node.SetActive(false);
            var cc = node.AddComponent<ChallengeControl>();
            cc.optimiseRendering = false;
            cc.buttonContainer = new GameObject("ButtonContainer", typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            cc.button = new GameObject("Button", typeof(Image), typeof(Button)).GetComponent<Button>();
            cc.text = new GameObject("Text").AddComponent<TextMeshProUGUI>();
            cc.back = new GameObject("Back").AddComponent<Image>();
            cc.front = new GameObject("Front").AddComponent<Image>();
            cc.leaderboardGlow = new GameObject("LeaderboardGlow").AddComponent<Image>();
            cc.rogueGlow = new GameObject("RogueGlow").AddComponent<Image>();
            cc.crown = new GameObject("Crown").AddComponent<Image>();
            // The node is activated only after all its parts are set, and then Init binds it to
            // the map and the challenge. The crown test pairs challenge 10 with board 0.
            node.SetActive(true);
            cc.Init(galaxy, challenge);
            return cc;
        }

        // ---- leaderboards ----

        [Fact]
        public void ABetterScoreIsSubmittedAndAWorseOneIsNot()
        {
            FreshInstall();
            GameServicesManager gsm = Connected();
            List<string> log = Logged(() =>
            {
                // Times are in seconds and lower is better. 30 is submitted as 30000 to LB0; 35 is
                // slower and skipped; 25 beats 30 and goes out as 25000.
                gsm.SubmitPlayerScore(0, 30f);
                gsm.SubmitPlayerScore(0, 35f);
                gsm.SubmitPlayerScore(0, 25f);
            });

            // Each line is cut at "submit score", so any prefix the log adds does not affect the
            // match.
            Assert.Equal(new[] { "submit score 30000 to LB0", "submit score 25000 to LB0" },
                log.FindAll(l => l.Contains("submit score")).ConvertAll(l => l.Substring(l.IndexOf("submit score"))));
            Assert.Equal(25f, gsm.GetPlayerScore(0));
        }

        [Fact]
        public void RankOneShowsTheCrown()
        {
            FreshInstall();
            // The rival's 28000, which is 28 seconds, beats the player's 30, so the player is rank
            // 2 and the node's crown is off.
            Board("{\"board\": \"LB0\", \"id\": \"rival\", \"name\": \"Rival\", \"score\": 28000}");
            GameServicesManager gsm = Connected();
            gsm.SubmitPlayerScore(0, 30f);
            ChallengeControl node = MapNode(10);
            Assert.Equal(2, gsm.GetPlayerRank(0));
            Assert.False(node.crown.enabled);

            gsm.SubmitPlayerScore(0, 25f);
            // A new player-centred fetch of eight rows and one step refresh the board. At 25
            // seconds the player leads it, and the crown turns on without another call on the
            // node.
            gsm.RequestPlayerCentredScores(0, 8);
            Engine.Step();

            Assert.Equal(1, gsm.GetPlayerRank(0));
            Assert.True(node.crown.enabled);
        }

        [Fact]
        public void ThePopupBoardListsThePlayerWithItsRank()
        {
            FreshInstall();
            Board("{\"board\": \"LB0\", \"id\": \"rival\", \"name\": \"Rival\", \"score\": 28000}");
            GameServicesManager gsm = Connected();
            gsm.SubmitPlayerScore(0, 30f);

            // Opens the popup board for board 0 in the galaxy map's context, asking for eight
            // rows; one step lets it fill.
            var board = UnityEngine.Object.Instantiate(Host.Services.LBContentPrefab()).GetComponent<LBContentController>();
            board.Init(0, LBContentController.DisplayContext.GalaxyUI, 8);
            Engine.Step();

            Transform rows = board.entryContainer;
            // There are two rows in time order: the rival's 28 seconds as Entry_1 and the player's
            // 30 as Entry_2, shown as 0:30.000. Only the player's row has its Player marker on,
            // and the not-connected notice is hidden.
            Assert.Equal(2, rows.childCount);
            Transform player = rows.Find("Entry_2");
            Assert.Equal("Player", player.Find("Name").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("0:30.000", player.Find("Score").GetComponent<TextMeshProUGUI>().text);
            Assert.True(player.Find("Player").gameObject.activeSelf);
            Assert.False(rows.Find("Entry_1").Find("Player").gameObject.activeSelf);
            Assert.False(board.notConnected.activeSelf);
        }

        // RatingsManager's third moment, from a save where challenge 10 has a star and a slow time
        // that two others beat on the board: a faster race takes rank 1, and leaving the level
        // raises the rate prompt for the store link of the app id. The next start reads it back.
        [Fact]
        public void ARaceThatBeatsTheOthersOnTheBoardRaisesTheRatePrompt()
        {
            // On the board the player has 35 seconds, Ada 25 and Bo 30, so the player starts
            // third. This test does not call FreshInstall and keeps whatever prefs are present.
            Board("{\"board\": \"LB0\", \"id\": \"local\", \"name\": \"Player\", \"score\": 35000}",
                "{\"board\": \"LB0\", \"id\": \"ada\", \"name\": \"Ada\", \"score\": 25000}",
                "{\"board\": \"LB0\", \"id\": \"bo\", \"name\": \"Bo\", \"score\": 30000}");
            BootAndRunOneSecond();
            // Challenge 10 gets one star and 35 seconds, the same time as the player's board row.
            PlayerData.instance.SetChallengeCompletion(10, 1, 35f);
            GameServicesManager gsm = GameServicesManager.instance;
            gsm.AttemptConnection();
            Engine.Step();
            Assert.Equal(3, gsm.GetPlayerRank(0));

            bool prompted = false;
            // The handler is attached before the race, so the flag catches the prompt whenever it
            // comes.
            RatingsManager.Event_RatingsManager_Prompt3Shown_AfterGoodPerformance += () => prompted = true;
            GameManager.instance.RequestLoadChallenge(10);
            RunUntil(() => Challenge && Challenge.challengeState == ChallengeManager.ChallengeState.Active, 5f); // a replay: no objective screen
            Hold("TurnLeft");
            Hold("TurnRight"); // braking: the racer stays put while the lines are crossed
            Engine.Run(20f);
            foreach (string line in new[] { "Checkpoint1", "Checkpoint2", "Checkpoint3", "FinishLine" })
                Challenge.NotifyRacerProgression(Player, ScriptRunner.Find("Track/" + line).GetComponent<TrackLine>());
            Assert.Equal(1, gsm.GetPlayerRank(0));
            Assert.False(prompted);

            ClickWhenReady(Buttons + "Finish", 10f);
            FinishCutscenes(maxTaps: 60, settle: 0f);
            RunUntil(() => prompted, 10f);
            Assert.Equal("market://details?id=" + Host.Services.AppId, UnityEngine.Object.FindObjectOfType<AndroidRateUsPopUp>().url);

            // After a restart, rank 1 and the new score of 20 seconds, to one decimal place, are
            // read back.
            Boot.Start();
            Engine.Run(1f);
            Assert.Equal(1, GameServicesManager.instance.GetPlayerRank(0));
            Assert.Equal(20f, GameServicesManager.instance.GetPlayerScore(0), 1);
        }

        // ---- connection ----

        [Fact]
        public void ConnectingSavesTheSettingSoTheNextStartConnectsByItself()
        {
            FreshInstall();
            GameServicesManager gsm = Start();
            Engine.Step();
            // With no saved setting, the first start does not connect on its own.
            Assert.False(gsm.IsServiceConnected);

            gsm.AttemptConnection();
            Engine.Step();
            // Connecting writes both useGameServices and autoConnectAttempted as true in the saved
            // player settings.
            Assert.True(SavedSetting("useGameServices"));
            Assert.True(SavedSetting("autoConnectAttempted"));

            gsm = Start();
            // A second Start over the saved prefs connects by itself within one second of running,
            // both to the service and to the network.
            Engine.Run(1f);
            Assert.True(gsm.IsServiceConnected);
            Assert.True(gsm.IsNetworkConnected);
        }

        // ---- achievements ----

        [Fact]
        public void TheTutorialAchievementUnlocksWhenTheChaptersLastChallengeIsCompleted()
        {
            FreshInstall();
            GameServicesManager gsm = Connected();

            // Completing challenge 4 in the Tutorial chapter is not enough; only completing 5
            // unlocks the achievement.
            Complete(4, StoryManager.Chapter.Tutorial);
            Assert.False(gsm.IsAchievementUnlocked(GameServicesManager.Achievement.CompleteTutorialChapter));

            Complete(5, StoryManager.Chapter.Tutorial);
            Assert.True(gsm.IsAchievementUnlocked(GameServicesManager.Achievement.CompleteTutorialChapter));
        }

        [Fact]
        public void AnIncrementalAchievementUnlocksOnItsLastStepAfter99PercentWasPushed()
        {
            FreshInstall();
            GameServicesManager gsm = Connected();
            // Adds 249 runs and 600 seconds of thrust in one go. The thrust achievement unlocks,
            // and FinishManyRuns is left at 99.6 percent, which is 249 of 250 runs, checked to
            // three decimal places.
            PlayerData.instance.IncrementRunsStat(249);
            PlayerData.instance.IncrementThrustTimeStat(600f);
            Engine.Step();
            Assert.True(gsm.IsAchievementUnlocked(GameServicesManager.Achievement.ThrustOffWallsALot));
            Assert.Equal(99.6f, Progress(GameServicesManager.Achievement.FinishManyRuns), 3);

            // The 250th run completes FinishManyRuns after one more step.
            PlayerData.instance.IncrementRunsStat(1);
            Engine.Step();
            Assert.True(gsm.IsAchievementUnlocked(GameServicesManager.Achievement.FinishManyRuns));
        }

        // ---- rate the app ----

        [Fact]
        public void TheAndroidPromptsDeclinedAnswerIsSavedAndStopsLaterPrompts()
        {
            FreshInstall();
            Start();
            Complete(16, StoryManager.Chapter.Intro); // Security Nexus: on to Expansion
            // The private static event field is read by reflection and invoked with no arguments,
            // as the map would invoke it. If nothing has subscribed, the field holds null and the
            // call throws.
            var cutsceneFinished = typeof(GalaxyUIController).GetField("Event_GalaxyUI_CutsceneFinished", BindingFlags.Static | BindingFlags.NonPublic);
            ((Delegate)cutsceneFinished.GetValue(null)).DynamicInvoke(); // the map's cutscene ends
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<AndroidRateUsPopUp>());

            // The declined answer is set for one step only and then cleared, so later prompts are
            // not answered for the test.
            GameServices.RateUsAnswer = AndroidDialogResult.DECLINED;
            Engine.Step();
            GameServices.RateUsAnswer = null;
            Assert.Null(UnityEngine.Object.FindObjectOfType<AndroidRateUsPopUp>());
            // The popup closes, and androidSupressRateUs, spelled as the code saves it, is true.
            Assert.True(SavedSetting("androidSupressRateUs"));

            // Start without FreshInstall keeps the prefs, so the saved refusal carries into this
            // second start.
            Start();
            bool reached = false;
            RatingsManager.Event_RatingsManager_Prompt2Shown_AfterGameOver += () => reached = true;
            // Challenge 40 in SystemFailure ends the game. The credits callback then reaches the
            // second prompt's moment, which raises the event but, after the refusal, shows no
            // popup.
            Complete(40, StoryManager.Chapter.SystemFailure); // the game is over: the credits follow
            GameManager.instance.RequestCreditsUICallback();
            Engine.Run(2.5f);
            Assert.True(reached);
            Assert.Null(UnityEngine.Object.FindObjectOfType<AndroidRateUsPopUp>());
        }
    }

}
