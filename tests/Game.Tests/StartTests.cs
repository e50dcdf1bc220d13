/*
 * Drives the game's start path through the host's boot: the first launch with its render benchmark
 * and language choice, the title and its side views, the galaxy map, and what a later Boot.Start
 * reads back from the same prefs file. Every test leans on HostTest's shared helpers (Click,
 * Engine.Run, State, prefs) and waits out simulated time, so fades, delayed saves and autosaves
 * have finished before anything is asserted. The tests that boot twice rely on what the first boot
 * wrote to prefs being what the second boot loads.
 */
using System.Collections.Generic;
using System.IO;
using CUL.UI;
using Host;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The start job: boot through the host's boot scene, the front end by clicks, and what a
    // restart (a second boot on the same prefs file) finds.
    public class StartTests : HostTest
    {
        public StartTests() : base("start") { }

        /// <summary>
        /// Walks a fresh first launch to the map. The language view shows an OK button and no back
        /// button. The chosen language and OK lead to the title after one second. Play leads to the
        /// map after two more seconds, and then the opening cutscenes are tapped through.
        /// </summary>
        static void FirstLaunchToMap(string language)
        {
            BootAndRunOneSecond();
            Assert.Equal(GameManager.GameState.Language, State);
            Assert.True(ScriptRunner.Find(Nav + "LanguageUI/OKButton").activeSelf);
            Assert.Null(GameObject.Find(Nav + "LanguageUI/BackButton"));
            Click(Nav + "LanguageUI/Buttons/Language_" + language);
            Click(Nav + "LanguageUI/OKButton");
            Engine.Run(1f);
            Assert.Equal(GameManager.GameState.Title, State);
            Click(Nav + "TitleUI/PlayButton");
            Engine.Run(2f);
            Assert.Equal(GameManager.GameState.GalaxyMap, State);
            FinishCutscenes(waitToStart: 0f, maxTaps: 40);
        }

        // A boot with the game states it goes through recorded, and the benchmark's screen and camera.
        static List<GameManager.GameState> BootRecordingStates(out GameObject screen, out GameObject camera)
        {
            Boot.Start();
            var states = new List<GameManager.GameState>();
            // Subscribed right after Boot.Start, so the list gets one entry per state change from
            // then on, read through State at the moment of each change.
            GameManager.Event_GameManager_GameStateChanged += () => states.Add(State);
            screen = ScriptRunner.Find("RenderRig/BenchmarkUI");
            camera = ScriptRunner.Find("RenderRig/BenchmarkCamera");
            return states;
        }

        [Fact]
        public void AFirstLaunchRunsTheRenderBenchmarkBeforeTheLanguageViewAndASecondLaunchRunsNone()
        {
            // On a first launch, after one second the benchmark screen and camera are active and
            // the language view does not exist yet. The states go InGame then Language, and the
            // saved player settings already hold rScale.
            List<GameManager.GameState> states = BootRecordingStates(out GameObject screen, out GameObject camera);
            Engine.Run(1f);
            Assert.True(screen.activeSelf && camera.activeSelf);
            Assert.Null(GameObject.Find(Nav + "LanguageUI"));
            RunUntil(() => State == GameManager.GameState.Language, 15f);
            Assert.Equal(new[] { GameManager.GameState.InGame, GameManager.GameState.Language }, states);
            Assert.Contains("rScale", SavedPlayerSettings());
            Engine.Run(0.25f); // the language view fades in
            Assert.False(screen.activeSelf || camera.activeSelf);
            Engine.Run(1f);
            PickEnglish();
            Assert.False(screen.activeSelf || camera.activeSelf);

            // The second boot on the same prefs skips the benchmark. Title is the only state
            // reached and neither benchmark object is active.
            states = BootRecordingStates(out screen, out camera);
            Engine.Run(1f);
            Assert.Equal(new[] { GameManager.GameState.Title }, states);
            Assert.False(screen.activeSelf || camera.activeSelf);
        }

        [Fact]
        public void FirstLaunchPicksALanguageThenGoesThroughTheTitleToTheGalaxyMap()
        {
            // A fresh save shows challenge 0 unlocked, 1 locked and 6 hidden. The popup for
            // challenge 0 reads "Training 1" in English.
            FirstLaunchToMap("English");
            Assert.Equal("English", PlayerData.instance.GetLanguage());
            Assert.Equal(ChallengeControl.ButtonStateEnum.unlocked, Node(0).buttonState);
            Assert.Equal(ChallengeControl.ButtonStateEnum.locked, Node(1).buttonState);
            Assert.Equal(ChallengeControl.ButtonStateEnum.hidden, Node(6).buttonState);

            Click(Map + "Challenge00Button");
            Engine.Run(1f);
            Assert.Equal("Training 1", ScriptRunner.Print(Map + "Challenge00/PopUp(Clone)/LevelPanel/LevelName"));
            Assert.Equal("Play", ScriptRunner.Print(Map + "Challenge00/PopUp(Clone)/LevelPanel/PlayButton/Text"));

            // Until challenge 1 is done the map shows no back button; the back key still leads out.
            Keys.Press(KeyCode.Escape);
            Engine.Run(1f);
            Assert.Equal(GameManager.GameState.Title, State);
        }

        [Fact]
        public void ASecondBootStartsAtTheTitleInTheSavedLanguageAndCountsTheSession()
        {
            FirstLaunchToMap("French");
            Assert.Equal("French", Localization.language);
            Engine.Run(6f); // the delayed save of the map's first visit

            // The second boot goes straight to the title in French with sessions counted as 2. On
            // the map the cutscene view stays inactive, since the first run already tapped through
            // them.
            Boot.Start();
            Engine.Run(1f);
            Assert.Equal(GameManager.GameState.Title, State);
            Assert.Equal("French", Localization.language);
            Assert.Equal(2, PlayerData.instance.GetPlayerStats().sessions);
            Click(Nav + "TitleUI/PlayButton");
            Engine.Run(2f);
            Assert.Equal(GameManager.GameState.GalaxyMap, State);
            Assert.False(UINavigationController.Instance.CachedUIViews["CutsceneUI"].gameObject.activeSelf);
            Click(Map + "Challenge00Button");
            Engine.Run(1f);
            // The same level's popup now shows its French name, so the saved language reaches the
            // localized text.
            Assert.Equal("Entraînement 1", ScriptRunner.Print(Map + "Challenge00/PopUp(Clone)/LevelPanel/LevelName"));

            Engine.Run(125f); // the autosave: every 120 s, written 5 s after it starts
            Assert.Contains("\\u0022sessions\\u0022:2", File.ReadAllText(prefs));
        }

        [Fact]
        public void ProgressAndSettingsSurviveARestart()
        {
            FirstLaunchToMap("English");
            // The back key takes the map back to the title, whose RenderFX button sets
            // disableRenderFX; the restart later checks it as true.
            Keys.Press(KeyCode.Escape);
            Engine.Run(1f);
            Click(Nav + "TitleUI/RenderFXButton");
            PlayerData.instance.SetSfxVolume(0.25f);
            // As a finished race records it: one star and a time on the first challenge.
            PlayerData.instance.SetChallengeCompletion(0, 1, 12.5f, true);
            // Six seconds, as in the French test, lets the delayed save write these changes before
            // the reboot.
            Engine.Run(6f);

            Boot.Start();
            Engine.Run(1f);
            // After the restart the settings are back, and the saved SFX volume is also applied to
            // MasterAudio's master level. The star on challenge 0 is still listed as unhandled
            // until the map is shown.
            Assert.True(PlayerData.instance.GetSettings().disableRenderFX);
            Assert.Equal(0.25f, PlayerData.instance.GetSfxVolume());
            Assert.Equal(0.25f, DarkTonic.MasterAudio.MasterAudio.MasterVolumeLevel);
            PlayerData.ChallengeDataRecord record = PlayerData.instance.GetChallengeDataRecord(0);
            Assert.Equal(1, record.starsAwarded);
            Assert.Equal(12.5f, record.bestTime);
            Assert.Equal(new[] { 0 }, PlayerData.instance.GetUnlockLineInfo().unhandledAwardedStars);

            Click(Nav + "TitleUI/PlayButton");
            Engine.Run(4f);
            FinishCutscenes(waitToStart: 0f, maxTaps: 40);
            // Showing the map takes up the pending star: node 0 turns completed and the list
            // empties. The best time of 12.5 s prints as "0:12.500".
            Assert.Equal(ChallengeControl.ButtonStateEnum.completed, Node(0).buttonState);
            Assert.Empty(PlayerData.instance.GetUnlockLineInfo().unhandledAwardedStars);
            Click(Map + "Challenge00Button");
            Engine.Run(1f);
            Assert.Equal("0:12.500", ScriptRunner.Print(Map + "Challenge00/PopUp(Clone)/LevelPanel/Best"));
        }

        [Fact]
        public void ObfuscatedSavesAreWrittenShiftedAndReadBack()
        {
            BootAndRunOneSecond();
            // With this save flag set on GameManager, the prefs written after 6 s hold neither the
            // "sessions" key nor the language name as plain text. A second boot still reads back
            // German, the best time 9 and sessions 2.
            GameManager.instance.obfuscatePlayerDataOnSave = true;
            PlayerData.instance.SetChallengeCompletion(0, 1, 9f, true);
            GameManager.instance.RequestChangeLanguage("German");
            Engine.Run(6f);
            Assert.DoesNotContain("sessions", File.ReadAllText(prefs));
            Assert.DoesNotContain("German", File.ReadAllText(prefs));

            Boot.Start();
            Engine.Run(1f);
            Assert.Equal(GameManager.GameState.Title, State);
            Assert.Equal("German", PlayerData.instance.GetLanguage());
            Assert.Equal(9f, PlayerData.instance.GetChallengeDataRecord(0).bestTime);
            Assert.Equal(2, PlayerData.instance.GetPlayerStats().sessions);
        }

        /// <summary>
        /// One Engine.Step right after the press, then one second of simulated time for the view
        /// change to finish.
        /// </summary>
        static void Escape()
        {
            Keys.Press(KeyCode.Escape);
            Engine.Step();
            Engine.Run(1f);
        }

        // The title's credits and language views, left by their back buttons and by the back key.
        [Fact]
        public void TheTitleLeadsToCreditsAndTheLanguageViewAndBothComeBack()
        {
            BootAndRunOneSecond();
            Assert.Equal(GameManager.GameState.Language, State);
            Escape(); // OK on the first launch's language choice
            Assert.Equal(GameManager.GameState.Title, State);

            Click(Nav + "TitleUI/CreditsButton");
            Engine.Run(1f);
            Assert.Equal(GameManager.GameState.Credits, State);
            Click(Nav + "CreditsUI/BackButton");
            Engine.Run(1f);
            Assert.Equal(GameManager.GameState.Title, State);
            Click(Nav + "TitleUI/CreditsButton");
            Engine.Run(1f);
            Escape();
            Assert.Equal(GameManager.GameState.Title, State);
            // The credits view left by the back key ends inactive, checked through the navigation
            // controller's cached views.
            Assert.False(UINavigationController.Instance.CachedUIViews[GameManager.creditsView].gameObject.activeSelf);

            Click(Nav + "TitleUI/LanguageButton");
            Engine.Run(1f);
            Assert.Equal(GameManager.GameState.Language, State);
            // Reached from the title, the language view has no OK button. Picking a language
            // raises LanguageChanged at once, before any Engine.Run, and Arabic sets
            // GameManager.isArabic.
            Assert.Null(GameObject.Find(Nav + "LanguageUI/OKButton"));
            int changes = 0;
            GameManager.Event_GameManager_LanguageChanged += () => changes++;
            Click(Nav + "LanguageUI/Buttons/Language_Arabic");
            Assert.Equal(1, changes);
            Assert.True(GameManager.isArabic);
            Click(Nav + "LanguageUI/BackButton");
            Engine.Run(1f);
            Assert.Equal(GameManager.GameState.Title, State);
            Click(Nav + "TitleUI/LanguageButton");
            Engine.Run(1f);
            Escape();
            Assert.Equal(GameManager.GameState.Title, State);
        }

        [Fact]
        public void AFilesContentAssignmentIsSavedOnItsOwn()
        {
            BootAndRunOneSecond();
            Assert.Equal(4, PlayerData.instance.GetFileContentID(6)); // first of bank 1 (files 4-7)
            Engine.Run(6f);

            Boot.Start();
            Engine.Run(1f);
            // After the restart file 5 maps to 5 and file 6 still maps to 4, so the assignment
            // read before the 6 s save was written and reloaded.
            Assert.Equal(5, PlayerData.instance.GetFileContentID(5));
            Assert.Equal(4, PlayerData.instance.GetFileContentID(6));

            // The last of the 16 files counts in the total collected.
            PlayerData.instance.SetFileCollected(15);
            // On this save, collecting only file 15 brings the total to 1.
            Assert.Equal(1, PlayerData.instance.GetTotalFilesCollected());
        }
    }
}
