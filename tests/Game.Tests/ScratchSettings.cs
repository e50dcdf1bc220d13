using System;
using System.IO;
using Host;
using StandIn;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class ScratchSettings
    {
        readonly ITestOutputHelper o;
        public ScratchSettings(ITestOutputHelper o) { this.o = o; }

        [Fact]
        public void Scratch2()
        {
            string path = Path.Combine(Path.GetTempPath(), "scratch-" + Guid.NewGuid().ToString("N") + ".json");
            Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", path);
            var prev = Engine.Output;
            Engine.Output = s => o.WriteLine(s);
            try
            {
                // Debug level load: a level scene opened alone.
                Engine.Reset();
                Services.Configure();
                var build = (Action)Delegate.CreateDelegate(typeof(Action), typeof(Boot).GetMethod("BuildBootScene", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic));
                Scenes.Register(Boot.BootScene, build);
                Race.RegisterLevels();
                string level = Google2u.Challenges.Instance.Rows[3]._SceneName;
                UnityEngine.SceneManagement.SceneManager.LoadScene(level);
                Engine.Run(5f);
                o.WriteLine("state " + GameManager.instance.GetGameState() + " level " + LevelManager.instance.levelState + " active " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + " cm " + (ChallengeManager.instance != null ? ChallengeManager.instance.challengeIndex.ToString() : "null"));
                o.WriteLine("errors " + Engine.ErrorCount);

                // iOS, iPhone X padding, viewport camera
                Boot.Start();
                Engine.Platform = RuntimePlatform.IPhonePlayer;
                var rig = RenderRigManager.instance;
                Host.Settings.Build(GameObject.Find("Canvas/Navigation").transform, rig);
                var credits = GameObject.Find("Canvas/Navigation").transform.Find("CreditsUI");
                GameObject.Find("Canvas/Navigation").GetComponent<ResizeUIForiPhoneX>().forceiPhoneXDispaly = true; rig.StartCoroutine(rig.BeginBenchmark(false)); Engine.Run(8);
                Engine.Run(1f);
                GameManager.instance.RequestCreditsUICallback();
                Engine.Run(1f);
                o.WriteLine("android " + credits.Find("Links/StoreButtonAndroid").gameObject.activeSelf + " ios " + credits.Find("Links/StoreButtonIOS").gameObject.activeSelf);
                rig.RefreshRenderConfig();
                Engine.Run(0.1f);
                var rt = (RectTransform)credits.parent;
                o.WriteLine("anchors " + rt.anchorMin + " " + rt.anchorMax);

                var src = new GameObject("Src", typeof(Camera)); src.GetComponent<Camera>().orthographic = true; src.GetComponent<Camera>().orthographicSize = 10; src.transform.position = new Vector3(0,0,-10);
                var tl = new GameObject("TL"); tl.transform.position = new Vector3(-5, 5, 0);
                var br = new GameObject("BR"); br.transform.position = new Vector3(5, -5, 0);
                var vp = new GameObject("VP", typeof(Camera)).AddComponent<UIViewport>();
                vp.sourceCamera = src.GetComponent<Camera>(); vp.topLeft = tl.transform; vp.bottomRight = br.transform; vp.fullSize = 10;
                Engine.Step();
                o.WriteLine("viewport " + vp.GetComponent<Camera>().rect + " size " + vp.GetComponent<Camera>().orthographicSize);
                o.WriteLine("errors " + Engine.ErrorCount);
            }
            finally { Engine.Output = prev; }
        }

        [Fact]
        public void Scratch3()
        {
            string path = Path.Combine(Path.GetTempPath(), "scratch-" + Guid.NewGuid().ToString("N") + ".json");
            Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", path);
            var prev = Engine.Output;
            Engine.Output = s => o.WriteLine(s);
            try
            {
                Boot.Start();
                var rig = RenderRigManager.instance;
                GameManager.instance.verboseLogBenchmarking = true;
                Engine.Run(1);
                GameManager.instance.RequestLoadChallenge(0);
                Engine.Run(3);
                o.WriteLine("cm " + ChallengeManager.instance.challengeState);
                rig.StartCoroutine(rig.BeginBenchmark(true));
                Engine.Run(4);
                o.WriteLine("cm " + ChallengeManager.instance.challengeState + " ui " + rig.benchmarkUI.activeSelf);
                typeof(ChallengeManager).GetField("_challengeState", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(ChallengeManager.instance, ChallengeManager.ChallengeState.Active);
                Engine.Run(7);
                o.WriteLine("cm " + ChallengeManager.instance.challengeState + " ui " + rig.benchmarkUI.activeSelf + " cfg " + PlayerData.instance.GetRenderConfig().HasValue);
                o.WriteLine("errors " + Engine.ErrorCount);
            }
            finally { Engine.Output = prev; }
        }

        [Fact]
        public void Scratch()
        {
            string path = Path.Combine(Path.GetTempPath(), "scratch-" + Guid.NewGuid().ToString("N") + ".json");
            Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", path);
            var prev = Engine.Output;
            Engine.Output = s => o.WriteLine(s);
            try
            {
                Boot.Start();
                var rig = RenderRigManager.instance;
                Host.Settings.Build(GameObject.Find("Canvas/Navigation").transform, rig);
                GameManager.instance.verboseLogBenchmarking = true;
                var r = new ScriptRunner(new StringWriterO(o));
                rig.StartCoroutine(rig.BeginBenchmark(true));
                r.Run(new StringReader(@"
wait 8
click Canvas/Navigation/LanguageUI/Buttons/Language_French
key Escape
wait 1
click Canvas/Navigation/TitleUI/RenderFXButton
click Canvas/Navigation/TitleUI/CreditsButton
wait 1
print Canvas/Navigation/CreditsUI/Links/StoreButtonAndroid
print Canvas/Navigation/CreditsUI/Links/StoreButtonIOS
click Canvas/Navigation/CreditsUI/Links/StoreButtonAndroid
key Escape
wait 1
key F2
print RenderRig/ChaseCamera Transform.localPosition
"));
                rig.CameraShake(2f, 0.5f);
                Engine.Step();
                o.WriteLine("shake " + rig.chaseCamera.transform.localPosition);
                Engine.Run(1f);
                o.WriteLine("after " + rig.chaseCamera.transform.localPosition);
                o.WriteLine("errors " + Engine.ErrorCount);
                o.WriteLine(File.ReadAllText(path));
            }
            finally { Engine.Output = prev; }
        }
    }

    class StringWriterO : StringWriter
    {
        readonly ITestOutputHelper o;
        public StringWriterO(ITestOutputHelper o) { this.o = o; }
        public override void WriteLine(string s) => o.WriteLine(s);
    }
}
