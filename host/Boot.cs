// The editor's part: the boot scene, built in code as the editor would hold it (the managers with
// their inspector fields, the render rig, the canvas with the front-end views), and the start of a
// fresh game process.
using System;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using CEffect.PostProcess;

namespace Host
{
    public static class Boot
    {
        public const string BootScene = GameManager.bootSceneName;

        public static void Start(string scene = BootScene)
        {
            Engine.Reset();
            RegisterScenes();
            SceneManager.LoadScene(scene);
            Engine.Step();
        }

        // A fresh process with the boot scene and the level scenes registered, nothing loaded yet.
        public static void RegisterScenes()
        {
            FreshProcess();
            Services.Configure();
            Scenes.Register(BootScene, BuildBootScene);
            Race.RegisterLevels();
        }

        // A new process has no subscribers on static events; tests boot many times in one process,
        // so the game's static events (and the plugin's) are emptied here. The plugin settings the
        // editor holds are filled in again.
        static void FreshProcess()
        {
            foreach (Type t in new[] { typeof(UM_GameServiceManager), typeof(AndroidAppInfoLoader) })
                ClearStaticDelegates(t);
            foreach (Type t in typeof(GameManager).Assembly.GetTypes())
                ClearStaticDelegates(t);

            var achievements = UltimateMobileSettings.Instance.Achievements;
            achievements.Clear();
            for (int i = 0; i < 16; i++)
                achievements.Add(new UM_Achievement
                {
                    Id = "AC" + i,
                    IsIncremental = i == 9 || i == 10,
                    Steps = i == 9 ? 250 : i == 10 ? 600 : 1,
                });
        }

        static void ClearStaticDelegates(Type t)
        {
            if (t.ContainsGenericParameters) return;
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (FieldInfo f in t.GetFields(flags))
                if (typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsLiteral && !f.IsInitOnly)
                    f.SetValue(null, null);
        }

        static GameObject Root(string name) => new GameObject(name);

        // Roots in the order Unity would wake them: GameManager first (the others read it in Awake).
        static void BuildBootScene()
        {
            var gm = Root("GameManager").AddComponent<GameManager>();
            gm.defaultScreenResolution = new Resolution { width = 1920, height = 1080 };
            gm.verboseLogBenchmarking = true;
            Race.BuildPrefabs(gm);

            Root("PlayerData").AddComponent<PlayerData>();
            Root("StoryManager").AddComponent<StoryManager>();
            Root("ThemeManager").AddComponent<ThemeManager>();
            Root("AudioManager").AddComponent<AudioManager>();
            Root("CutsceneManager").AddComponent<CutsceneManager>();
            Root("GameServicesManager").AddComponent<GameServicesManager>().pingAddress = "127.0.0.1";
            Root("RatingsManager").AddComponent<RatingsManager>();
            Root("LevelManager").AddComponent<LevelManager>();
            var quality = Root("PlatformQualityManager").AddComponent<PlatformQualityManager>();
            FrontEndUi.Set(quality, "m_runOnlyOnFirstLaunch", true);
            // The benchmark shader asset is missing art: a blank placeholder under the shader's name.
            FrontEndUi.Set(quality, "m_benchmarkShader", new Shader { name = "Hidden/Quality/BenchmarkShader" });

            var eventSystem = Root("EventSystem").AddComponent<EventSystem>();
            Canvas canvas = FrontEnd.BuildCanvas(gm);
            BuildRenderRig(canvas, eventSystem);
            Settings.Build(canvas.transform.Find("Navigation"), UnityEngine.Object.FindObjectOfType<RenderRigManager>());
        }

        static void BuildRenderRig(Canvas canvas, EventSystem eventSystem)
        {
            GameObject rigGo = Root("RenderRig");
            var rig = rigGo.AddComponent<RenderRigManager>();

            GameObject chase = Child(rigGo, "ChaseCamera");
            chase.tag = "MainCamera";
            chase.AddComponent<Camera>();
            rig.chaseCamera = chase.AddComponent<CameraChase>();
            GameObject ui = Child(rigGo, "UICamera");
            Camera uiCamera = ui.AddComponent<Camera>();
            uiCamera.orthographic = true;
            uiCamera.orthographicSize = 540f; // half the canvas height: it sees the whole canvas
            rig.uiCamera = ui.AddComponent<CameraUI>();
            // An inset camera drawing into the screen area between two corner markers of the UI.
            var inset = Child(rigGo, "ViewportCamera").AddComponent<UIViewport>();
            inset.GetComponent<Camera>().orthographic = true;
            inset.sourceCamera = uiCamera;
            inset.topLeft = FrontEndUi.Placed("ViewportTopLeft", canvas.transform, new Vector2(192f, 324f), Vector2.zero).transform;
            inset.bottomRight = FrontEndUi.Placed("ViewportBottomRight", canvas.transform, new Vector2(960f, -324f), Vector2.zero).transform;
            inset.fullSize = 5f;
            GameObject fx = Child(rigGo, "FXCamera");
            fx.AddComponent<Camera>();
            rig.fxCamera = fx.AddComponent<CameraFX>();
            rig.chromatic = fx.AddComponent<RetroUber>();
            rig.bloom = fx.AddComponent<FastMobileBloom>();
            rig.finalCamera = Child(rigGo, "FinalCamera").AddComponent<Camera>();
            rig.reflection = Child(rigGo, "Reflection");
            rig.scanline = Child(rigGo, "Scanline");
            rig.benchmarkCamera = Child(rigGo, "BenchmarkCamera");
            rig.benchmarkCamera.AddComponent<Camera>();
            rig.benchmarkCamera.SetActive(false);
            // The benchmark track, a loop 10 in front of the benchmark camera, shown with it.
            GameObject trail = Child(rig.benchmarkCamera, "BenchmarkTrail");
            trail.AddComponent<TrailRenderer>();
            Vector3[] loop = { new Vector3(-6, -3, 10), new Vector3(6, -3, 10), new Vector3(6, 3, 10), new Vector3(-6, 3, 10), new Vector3(-6, -3, 10) };
            trail.AddComponent<BenchmarkTrail>().points = Array.ConvertAll(loop, p =>
                { Transform t = Child(rig.benchmarkCamera, "TrailPoint").transform; t.localPosition = p; return t; });
            rig.benchmarkUI = Child(rigGo, "BenchmarkUI");
            rig.benchmarkUI.AddComponent<BenchmarkUI>().message = rig.benchmarkUI.AddComponent<Text>();
            rig.benchmarkUI.SetActive(false);
            rig.eventSystem = eventSystem;
            rig.cameraShakes = new System.Collections.Generic.List<CameraShake>();

            rig.canvas = canvas;
            rig.canvasRoot = (RectTransform)canvas.transform;
            GameObject fader = FrontEndUi.Node("ScreenFader", canvas.transform, typeof(Image));
            fader.GetComponent<Image>().color = Color.black;
            rig.screenFader = fader.AddComponent<ImageFadeInOut>();
            rig.screenFader.transitionTime = 0.25f;
        }

        // A plain object under parent, placed at its origin.
        internal static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
