using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using CUL.UI;
using Host;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // What the tests on the host share: each test gets its own PlayerPrefs file (PLAYERPREFS_PATH set
    // for the test, then restored and the file deleted, with the game services' file beside it) and
    // fails if the game logged an exception; the front end's paths, and the helpers that click, wait
    // and tap through dialogue the way a player does.
    public abstract class HostTest : IDisposable
    {
        protected const string Nav = "Canvas/Navigation/";
        protected const string Map = Nav + "GalaxyUI/ScrollView/Content/";
        protected const string Hud = Nav + "RacingUI/";
        protected const string Buttons = Hud + "ObjectiveUI/Buttons/";

        protected readonly string prefs;
        readonly string services; // the stand-in game services' file for these prefs
        readonly string otherPrefs = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH");
        readonly int exceptionsBefore = Engine.ExceptionCount;

        protected HostTest(string name)
        {
            prefs = Path.Combine(Path.GetTempPath(), name + "-tests-" + Guid.NewGuid().ToString("N") + ".json");
            Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", prefs);
            services = GameServices.DataPath;
        }

        public virtual void Dispose()
        {
            Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", otherPrefs);
            if (File.Exists(prefs)) File.Delete(prefs);
            if (File.Exists(services)) File.Delete(services);
            Assert.True(exceptionsBefore == Engine.ExceptionCount, "the game logged an exception during the test");
        }

        // The PlayerSettings string as saved in this test's prefs file.
        protected string SavedPlayerSettings() =>
            JsonDocument.Parse(File.ReadAllText(prefs)).RootElement.GetProperty("String").GetProperty("PlayerSettings").GetString();

        protected static GameManager.GameState State => GameManager.instance.GetGameState();
        protected static ChallengeManager Challenge => ChallengeManager.instance;
        protected static GameObject Player => GameManager.instance.player;
        protected static GameObject CutsceneView => UINavigationController.Instance.CachedUIViews["CutsceneUI"].gameObject;
        protected static GalaxyUIController GalaxyView => UINavigationController.Instance.CachedUIViews["GalaxyUI"].GetComponent<GalaxyUIController>();
        protected static ChallengeControl Node(int id) => GalaxyView.challengeControls[id];

        // A boot through the host's boot scene on this test's prefs, the render benchmark of a fresh
        // install waited for, then a second of frames.
        protected static void BootAndRunOneSecond()
        {
            Boot.Start();
            RunUntil(() => PlayerData.instance.GetRenderConfig() != null, 15f);
            Engine.Run(1f);
        }

        // On a first launch's language view: English, then OK, and a second for the title to come in.
        protected static void PickEnglish()
        {
            Click(Nav + "LanguageUI/Buttons/Language_English");
            Click(Nav + "LanguageUI/OKButton");
            Engine.Run(1f);
        }

        protected static void Click(string path)
        {
            Assert.True(Pointer.Click(ScriptRunner.Find(path)), Pointer.LastReason);
            Engine.Step();
        }

        // A first start (the language picked) with the given progress, saved; after a restart the
        // title's Play opens the map and its arrival plays out.
        protected static void MapWith(Action<PlayerData> progress)
        {
            BootAndRunOneSecond();
            PickEnglish();
            progress(PlayerData.instance);
            Engine.Run(6f);
            Boot.Start();
            Engine.Run(1f);
            Click(Nav + "TitleUI/PlayButton");
            Engine.Run(2f);
            FinishCutscenes();
            FinishCutscenes();
        }

        // Boots, loads the level of the challenge as the map's play button does, taps through any
        // intro dialogue and presses Begin.
        protected static void Race(string scene)
        {
            BootAndRunOneSecond();
            PlayerData.instance.SetRenderConfig(renrovan.RenderSettings.GetDefaultRenderConfig());
            GameManager.instance.RequestLoadChallenge(int.Parse(scene.Substring(6)));
            RunUntil(() => Challenge && Challenge.challengeState == ChallengeManager.ChallengeState.Intro, 5f);
            Assert.Equal(scene, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            FinishCutscenes(waitToStart: 3f, maxTaps: 60, settle: 0f);
            ClickWhenReady(Buttons + "Begin", 10f);
            RunUntil(() => Challenge.challengeState == ChallengeManager.ChallengeState.Active, 2f);
        }

        // Clicks the button as soon as it is shown and takes input.
        protected static void ClickWhenReady(string path, float seconds)
        {
            RunUntil(() => GameObject.Find(path) is GameObject b && Pointer.Click(b), seconds);
        }

        // The lines the game logged while the action ran (still passed on to the output).
        protected static List<string> Logged(Action action)
        {
            var log = new List<string>();
            Action<string> output = Engine.Output;
            Engine.Output = s => { log.Add(s); output?.Invoke(s); };
            try { action(); }
            finally { Engine.Output = output; }
            return log;
        }

        protected static void RunUntil(Func<bool> done, float seconds)
        {
            for (float end = Engine.Now + seconds; !done(); Engine.Step())
                Assert.True(Engine.Now < end, "timed out");
        }

        // Presses and lets go of a racing button on the HUD, as a finger held on it.
        protected static void Hold(string button) { GameObject b = ScriptRunner.Find(Hud + button); Pointer.Enter(b); Pointer.Down(b); }
        protected static void Let(string button) { GameObject b = ScriptRunner.Find(Hud + button); Pointer.Up(b); Pointer.Exit(b); }

        // Taps the dialogue on until the view closes: first waits up to waitToStart seconds for one to
        // start, then taps ContinueButton every tapEvery seconds (at most maxTaps taps), asserts the view
        // closed, and lets the game run settle seconds.
        protected static void FinishCutscenes(float waitToStart = 5f, int maxTaps = 80, float tapEvery = 0.5f, float settle = 1f)
        {
            for (float end = Engine.Now + waitToStart; !CutsceneView.activeSelf && Engine.Now < end; ) Engine.Step();
            for (int i = 0; i < maxTaps && CutsceneView.activeSelf; i++)
            {
                Engine.Run(tapEvery);
                if (GameObject.Find(Nav + "CutsceneUI/ContinueButton") is GameObject next) Pointer.Click(next);
                Engine.Step();
            }
            Assert.False(CutsceneView.activeSelf);
            if (settle > 0f) Engine.Run(settle);
        }
    }
}
