using System;
using System.IO;
using System.Linq;
using Host;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The race job (jobs 3 and 4) on the host's levels: each is a ring run anticlockwise, which a
    // player holding the left button drives round (host/LevelsRace.cs). One race goes from the
    // map's popup to the results and back; the rest load a challenge directly and check one rule.
    public class RaceTests : HostTest
    {
        public RaceTests() : base("race") { }

        static ChallengeManager.RacerInfo Info => Challenge.GetRacerInfo(Player);
        // Presses Begin on the intro's objective screen.
        static void Begin()
        {
            ClickWhenReady(Buttons + "Begin", 10f);
            RunUntil(() => Challenge.challengeState == ChallengeManager.ChallengeState.Active, 2f);
        }

        // A boot on this test's prefs (the start's benchmark waited for), then the challenge loaded as
        // the popup's play button does.
        static void Load(int id, bool recordGhost = false)
        {
            BootAndRunOneSecond();
            GameManager.instance.writeGhostDataToDisk = recordGhost;
            GameManager.instance.RequestLoadChallenge(id);
            RunUntil(() => Challenge && Challenge.challengeState == ChallengeManager.ChallengeState.Intro, 5f);
            Assert.Equal("Level_" + id, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        static void Cross(string line) =>
            Challenge.NotifyRacerProgression(Player, ScriptRunner.Find("Track/" + line).GetComponent<TrackLine>());

        // One lap of the given length, its lines crossed in order (the racer held still by braking).
        static void Lap(float seconds)
        {
            Engine.Run(seconds);
            Cross("Checkpoint1");
            Cross("Checkpoint2");
            Cross("Checkpoint3");
            Cross("FinishLine");
        }

        static PlayerData.ChallengeDataRecord Record(int id) => PlayerData.instance.GetChallengeDataRecord(id);

        [Fact]
        public void ARaceFromTheMapPopupEndsOnTheResultsAndQuitsBackToTheMapWithStarsAndBestTimeSaved()
        {
            // A player who has done the training level (and whose render config is saved) starts
            // the game again and goes to the map.
            MapWith(data => data.SetChallengeCompletion(0, 1, 20f));

            Click(Map + "Challenge01Button");
            Engine.Run(1f);
            Click(Map + "Challenge01/PopUp(Clone)/LevelPanel/PlayButton");
            RunUntil(() => Challenge, 5f);
            Assert.Equal(ChallengeManager.RaceFormat.UnlimitedLaps, Challenge.raceFormat);
            FinishCutscenes(maxTaps: 60, settle: 0f);
            Begin();
            Assert.True(ScriptRunner.Find(Hud + "Pause").activeSelf);

            // Holding left thrusts and steers left; the racer rides the ring round.
            Hold("TurnLeft");
            ControlState controls = Player.GetComponent<Racer>().controls;
            Assert.True(controls.Accelerate && controls.Left && !controls.Right);
            Engine.Run(3f);
            Assert.True(int.Parse(ScriptRunner.Print(Hud + "Speedo")) > 10);
            RunUntil(() => Challenge.challengeState == ChallengeManager.ChallengeState.ObjectiveUI, 40f);
            Let("TurnLeft");

            // A rolling start, then one lap well under the third pass time: three stars.
            float lap = Info.lapTimes.Single();
            Assert.InRange(lap, 8f, 22f);
            Assert.Equal(ChallengeManager.SuccessState.Passed3, Challenge.successState);
            RunUntil(() => Time.timeScale == 0f, 1f); // the results screen slows time to a stop
            Assert.Equal(GameManager.FormatTime(lap), ScriptRunner.Print(Hud + "Timings/AttemptTime"));

            // The results take input once the stars have been shown; Finish (Quit) leaves the level.
            ClickWhenReady(Buttons + "Finish", 10f);
            Assert.Equal(GameManager.FormatTime(lap), ScriptRunner.Print(Hud + "Timings/AttemptTime"));
            FinishCutscenes(maxTaps: 60, settle: 0f); // the challenge's outro
            RunUntil(() => State == GameManager.GameState.GalaxyMap, 10f);
            Assert.Null(GameObject.Find("RacerStartMarker"));
            Assert.Equal(3, Record(1).starsAwarded);
            Assert.Equal(lap, Record(1).bestTime);
            Assert.Equal(1f, Time.timeScale);

            // The prefs file holds them: a new boot reads them back.
            Engine.Run(6f);
            Boot.Start();
            Engine.Run(1f);
            Assert.Equal(3, Record(1).starsAwarded);
            Assert.Equal(lap, Record(1).bestTime);
        }

        // Stars from the pass times of each race format (the table's rows): lap formats wait for the
        // rolling start at the finish line; the lap times here are the time between finishes.
        [Theory]
        [InlineData(18, new[] { 25f }, 2)]              // TimeTrial 40/30/22: best lap
        [InlineData(9, new[] { 45f, 21f }, 3)]          // UnlimitedLaps 40/30/22: best lap, a slow lap first
        [InlineData(11, new[] { 20f, 20f, 20f }, 1)]    // XLaps: 3 laps, no pass time
        [InlineData(12, new[] { 45f, 30f, 35f }, 1)]    // XLapsUnderY: 2 laps under 40
        [InlineData(14, new[] { 40f, 40f, 35f }, 2)]    // Endurance 150/120/90: total of 3 laps
        [InlineData(13, new[] { 60f }, 1)]              // TimeLimit 90: finish within it
        public void StarsComeFromThePassTimesOfTheRaceFormat(int id, float[] laps, int stars)
        {
            Load(id);
            Begin();
            Hold("TurnLeft");
            Hold("TurnRight");
            Assert.False(Player.GetComponent<Racer>().controls.Accelerate);
            bool rolling = Info.racingState == ChallengeManager.RacerInfo.RacingState.RollingStart; // lap formats
            Assert.Equal(laps.Length > 1, rolling); // the rows here run lap formats over more than one lap
            if (rolling)
            {
                Cross("FinishLine");
                Assert.Equal(ChallengeManager.RacerInfo.RacingState.Racing, Info.racingState);
            }
            for (int i = 0; i < laps.Length; i++)
            {
                Assert.Equal(ChallengeManager.SuccessState.NotYetPassed, Challenge.successState);
                Lap(laps[i]);
            }

            Assert.Equal(laps.Length, Info.lapTimes.Count);
            for (int i = 0; i < laps.Length; i++) Assert.Equal(laps[i], Info.lapTimes[i], 1);
            Assert.Equal(stars, (int)Challenge.successState);
            Assert.Equal(stars, Record(id).starsAwarded);
            float expected = Challenge.raceFormat == ChallengeManager.RaceFormat.TimeLimit ? 90f - laps[0]
                : rolling && Challenge.raceFormat != ChallengeManager.RaceFormat.UnlimitedLaps ? laps.Sum()
                : laps.Min();
            Assert.Equal(expected, Record(id).bestTime, 1);
        }

        [Fact]
        public void ALineCrossedOutOfOrderIsIgnoredAndAFinishOutOfOrderVoidsTheLap()
        {
            Load(18);
            Begin();
            Hold("TurnLeft");
            Hold("TurnRight");
            Engine.Run(5f);
            Cross("Checkpoint1");
            Cross("Checkpoint3");
            Cross("FinishLine");
            Assert.Empty(Info.lapTimes);
            Assert.All(Info.lapProgress, n => Assert.False(n.reached));

            Lap(5f);
            Assert.Equal(10f, Info.lapTimes.Single(), 1);
        }

        // On a lap count (challenge 11: 3 laps), a restart drops the laps of the run it ends and plays
        // the reset sound once, though the racer's sounds were switched off and on.
        [Fact]
        public void ARestartMidRunCountsTheLapsAgainAndSoundsOnce()
        {
            Load(11);
            Begin();
            Hold("TurnLeft");
            Hold("TurnRight");
            RacerSFX sfx = Player.GetComponentInChildren<RacerSFX>();
            sfx.enabled = false;
            sfx.enabled = true;
            Cross("FinishLine");
            Lap(20f);
            Lap(20f);
            Assert.Single(Logged(() => Click(Hud + "Restart")), l => l.EndsWith("MasterAudio: play RacerReset"));
            Assert.Empty(Info.lapTimes);

            Cross("FinishLine");
            Lap(20f);
            Assert.Single(Info.lapTimes);
            Assert.Equal(ChallengeManager.SuccessState.NotYetPassed, Challenge.successState);
            Lap(20f);
            Lap(20f);
            Assert.Equal(60f, Info.GetBestAttempt().Value, 1);
        }

        [Fact]
        public void TimeExtensionLinesAddTimeOnceAndComeBackOnRestart()
        {
            Load(13);
            Begin();
            Hold("TurnLeft");
            GameObject extension = ScriptRunner.Find("Track/TimeExtension1");
            RunUntil(() => Info.timeLimit > 90f, 10f);
            Assert.Equal(95f, Info.timeLimit);
            Assert.False(extension.GetComponent<EdgeCollider2D>().enabled);

            Click(Hud + "Restart");
            Assert.Equal(90f, Info.timeLimit);
            Assert.True(extension.GetComponent<EdgeCollider2D>().enabled);

            // Both lines on the way round: the time left at the finish counts them.
            RunUntil(() => Info.lapTimes.Count == 1, 30f);
            Assert.Equal(100f, Info.timeLimit);
            Assert.Equal(100f - Info.lapTimes[0], Info.GetBestAttempt().Value, 2);
            Assert.Equal(ChallengeManager.SuccessState.Passed, Challenge.successState);
        }

        [Fact]
        public void WhenTheTimeLimitRunsOutTheRacerDiesAndRestartsOnItsOwn()
        {
            Load(13);
            Begin();
            Hold("TurnLeft");
            Hold("TurnRight");
            Racer racer = Player.GetComponent<Racer>();
            Vector3 start = Player.transform.position;
            int died = 0, restarted = 0;
            Challenge.Event_ChallengeManager_PlayerDied += () => died++;
            Challenge.Event_ChallengeManager_PlayerRestarted += () => restarted++;

            RunUntil(() => !racer.isAlive, 95f);
            Assert.Equal(1, died);
            Assert.InRange(Challenge.GetTimerDisplayValue(), 0f, 0.1f);
            Engine.Run(1.4f);
            Assert.False(racer.isAlive);
            Engine.Run(0.2f);
            Assert.True(racer.isAlive);
            Assert.Equal(1, restarted);
            Assert.Equal(start, Player.transform.position);
            Assert.InRange(Challenge.GetTimerDisplayValue(), 89.5f, 90f);
        }

        [Fact]
        public void PauseStopsTimeResumeRestartsItAndQuitFromPauseLeavesWithoutStars()
        {
            Load(18);
            Begin();
            Hold("TurnLeft");
            Engine.Run(3f);
            Click(Hud + "Pause");
            Engine.Run(1f);
            Assert.Equal(0f, Time.timeScale);
            Vector3 at = Player.transform.position;
            float timer = Challenge.GetTimerDisplayValue();
            Assert.True(ScriptRunner.Find(Buttons + "Resume").activeInHierarchy);
            Assert.Null(GameObject.Find(Buttons + "Begin"));
            Engine.Run(1f);
            Assert.Equal(at, Player.transform.position);
            Assert.Equal(timer, Challenge.GetTimerDisplayValue());

            // The pause screen's sound controls reach the saved settings.
            Click(Buttons + "Audio/SfxOff");
            Assert.Equal(0f, PlayerData.instance.GetSfxVolume());
            Click(Buttons + "Audio/SfxOn");
            Assert.Equal(1f, PlayerData.instance.GetSfxVolume());

            Click(Buttons + "Resume");
            Engine.Run(1f);
            Assert.Equal(1f, Time.timeScale);
            Assert.NotEqual(at, Player.transform.position);

            Click(Hud + "Pause");
            Engine.Run(1f);
            Click(Buttons + "Quit");
            RunUntil(() => State == GameManager.GameState.GalaxyMap, 5f);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(0, Record(18).starsAwarded);
        }

        [Fact]
        public void TheBestTimeIsSavedOnlyWhenItIsBetter()
        {
            foreach ((float lap, int stars, float best) in new[] { (35f, 1, 35f), (38f, 1, 35f), (25f, 2, 25f) })
            {
                Load(18);
                Begin();
                Hold("TurnLeft");
                Hold("TurnRight");
                Lap(lap);
                Assert.Equal(stars, Record(18).starsAwarded);
                Assert.Equal(best, Record(18).bestTime, 1);
                Engine.Run(6f); // the delayed save
            }
        }

        [Fact]
        public void ALevelOpenedAloneBringsUpTheBootSceneAndRacesItsChallengeAtOnce()
        {
            Boot.Start("Level_7");
            RunUntil(() => Challenge && Challenge.challengeState == ChallengeManager.ChallengeState.Active, 5f);
            Assert.Equal(7, Challenge.challengeIndex);
            Assert.Equal("Level_7", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<RacerStartMarker>());
        }

        [Fact]
        public void AGhostReplaysItsRunAndTheRecorderWritesThePlayersBestRunInTheSameForm()
        {
            // No ghost data named: the ghost racer stays disabled.
            Load(18);
            Racer ghost = UnityEngine.Object.FindObjectOfType<Ghost>().GetComponent<Racer>();
            Engine.Step();
            Assert.False(ghost.transform.Find("Thruster").gameObject.activeSelf);

            // The player's best run, recorded while racing.
            string file = Path.Combine(AppContext.BaseDirectory, "Ghosts", "Ghost_18.csv");
            if (File.Exists(file)) File.Delete(file);
            Load(18, recordGhost: true);
            Begin();
            Hold("TurnLeft");
            RunUntil(() => File.Exists(file), 30f);
            string[] lines = File.ReadAllLines(file);
            File.Delete(file);
            Assert.Equal("time,x,y,rotation,accelerate", lines[0]);
            Assert.InRange(lines.Length - 1, (int)(Info.lapTimes[0] / 0.02f) - 2, (int)(Info.lapTimes[0] / 0.02f) + 2);

            // A ghost race replays the shipped run from the start of each of the player's runs.
            Load(7);
            ghost = UnityEngine.Object.FindObjectOfType<Ghost>().GetComponent<Racer>();
            Begin();
            Assert.True(ghost.transform.Find("Thruster").gameObject.activeSelf);
            Vector3 start = ghost.transform.position;
            Engine.Run(2f);
            Assert.True((ghost.transform.position - start).magnitude > 10f);
            Assert.True(ghost.controls.Accelerate);
            Click(Hud + "Restart");
            Engine.Run(0.1f);
            Assert.True((ghost.transform.position - start).magnitude < 1f);
        }
    }
}
