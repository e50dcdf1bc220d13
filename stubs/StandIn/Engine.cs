// Stand-in plumbing (not in Unity): the frame loop that plays the Unity player's part, running
// MonoBehaviour messages, coroutines, destroys and scene loads in Unity's order (plain re-implementation for the host).
// Frame: time advances 1/60 s (unscaled) -> pending scene loads -> fixed steps (Start, FixedUpdate, physics)
// -> Start -> Update -> coroutines -> LateUpdate -> WaitForEndOfFrame coroutines -> pending Destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StandIn
{
    /// <summary>
    /// Runs scene loads, messages, coroutines and destroys close to Unity's order, with one shift
    /// in timing. Objects passed to Destroy are removed only at the very end of the frame, after
    /// the WaitForEndOfFrame coroutines. Unity removes them before rendering, which comes before
    /// those coroutines, so here those coroutines can still find such objects alive.
    /// </summary>
    internal sealed class SceneData
    {
        public readonly string name;
        public bool loaded = true;
        public readonly List<Transform> roots = new List<Transform>();
        public SceneData(string name) { this.name = name; }
    }

    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        public static Action<string> Output = s => Console.WriteLine(s);
        public static RuntimePlatform Platform = RuntimePlatform.Android;
        // Exceptions logged since the process began (Reset leaves it).
        public static int ExceptionCount { get; internal set; }
        public static float Now => (float)unscaledTime;

        internal static double time, unscaledTime, fixedTime, deltaTime, unscaledDeltaTime;
        internal static float timeScale = 1f, fixedDeltaTime = 0.02f;
        internal static int frameCount;
        internal static bool inFixed;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> unstarted = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double at)> destroyQueue = new List<(Object, double)>();
        static readonly List<(string name, LoadSceneMode mode)> pendingLoads = new List<(string, LoadSceneMode)>();
        static readonly List<Transform> assetRoots = new List<Transform>();
        static readonly Dictionary<(Type, string), List<MethodInfo>> methodCache = new Dictionary<(Type, string), List<MethodInfo>>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();
        static int deferDepth;
        internal static readonly List<SceneData> scenes = new List<SceneData>();
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static SceneData activeScene, DontDestroyScene, buildingScene;
        internal static int prefabDepth;

        static Engine() { Init(); }

        static void Init()
        {
            activeScene = new SceneData("Untitled");
            scenes.Add(activeScene);
            DontDestroyScene = new SceneData("DontDestroyOnLoad");
        }

        // Destroys everything (OnDisable and OnDestroy run, as when the player quits), then clears
        // scenes, registrations, time, input and settings for a fresh boot in the same process.
        public static void Reset()
        {
            for (int pass = 0; pass < 5 && objects.Count > 0; pass++)
            {
                foreach (GameObject go in objects.ToArray())
                    if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyNow(go);
                objects.RemoveAll(g => g.m_Destroyed);
            }
            foreach (GameObject go in objects) go.m_Destroyed = true;
            foreach (SceneData s in scenes) s.loaded = false;
            if (DontDestroyScene != null) DontDestroyScene.loaded = false;
            objects.Clear(); behaviours.Clear(); unstarted.Clear(); coroutines.Clear(); destroyQueue.Clear();
            pendingLoads.Clear(); assetRoots.Clear(); methodCache.Clear(); messageCache.Clear(); deferred.Clear(); deferDepth = 0; scenes.Clear(); builders.Clear();
            buildingScene = null; prefabDepth = 0;
            time = unscaledTime = fixedTime = deltaTime = unscaledDeltaTime = 0;
            timeScale = 1f; fixedDeltaTime = 0.02f; frameCount = 0; inFixed = false;
            Platform = RuntimePlatform.Android;
            Cloner.ClearCaches(); Input.ResetState(); PlayerPrefs.ResetCache(); GameServices.Unload(); Screen.ResetState(); Application.ResetState(); QualitySettings.ResetState();
            UnityEngine.Physics2D.ResetState();
            Init();
        }

        public static void Run(float seconds)
        {
            double end = unscaledTime + seconds - 1e-6;
            while (unscaledTime < end) Step();
        }

        public static void Step()
        {
            frameCount++;
            unscaledDeltaTime = FrameTime;
            unscaledTime += FrameTime;
            deltaTime = FrameTime * (double)timeScale;
            time += deltaTime;
            Input.BeginFrame();
            LoadPendingScenes();

            while (fixedTime + fixedDeltaTime <= time + 1e-9)
            {
                fixedTime += fixedDeltaTime;
                inFixed = true;
                RunStarts();
                Broadcast("FixedUpdate");
                UnityEngine.Physics2D.InternalStep(fixedDeltaTime);
                inFixed = false;
            }

            RunStarts();
            Broadcast("Update");
            ResumeCoroutines(false);
            Broadcast("LateUpdate");
            ResumeCoroutines(true);
            RunDestroys();
            behaviours.RemoveAll(b => b.m_Destroyed);
            objects.RemoveAll(g => g.m_Destroyed);
        }

        // ---- objects ----

        internal static void Register(GameObject go)
        {
            objects.Add(go);
            if (prefabDepth > 0) { go.m_Asset = true; assetRoots.Add(go.m_Transform); return; }
            if (activeScene == null || !activeScene.loaded) { activeScene = new SceneData("Untitled"); scenes.Add(activeScene); }
            go.m_Scene = buildingScene ?? activeScene;
            go.m_Scene.roots.Add(go.m_Transform);
        }

        internal static List<Transform> RootList(GameObject go)
        {
            GameObject root = go.Root;
            return root.m_Asset ? assetRoots : root.m_Scene.roots;
        }

        internal static IEnumerable<GameObject> AllObjects()
        {
            foreach (GameObject go in objects.ToArray()) if (!go.m_Destroyed) yield return go;
        }

        internal static IEnumerable<GameObject> SceneRoots()
        {
            var all = new List<SceneData>(scenes) { DontDestroyScene };
            foreach (SceneData s in all)
                foreach (Transform t in s.roots.ToArray()) yield return t.gameObject;
        }

        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static void Reparent(Transform t, Transform p)
        {
            GameObject go = t.gameObject, oldRoot = go.Root;
            if (t.m_Parent == null) RootList(go).Remove(t); else t.m_Parent.m_Children.Remove(t);
            t.m_Parent = p;
            if (p != null) { p.m_Children.Add(t); return; }
            go.m_Asset = oldRoot.m_Asset;
            go.m_Scene = oldRoot.m_Scene;
            RootList(go).Add(t);
        }

        internal static void MoveToScene(GameObject go, SceneData scene)
        {
            if (go.m_Transform.m_Parent != null || go.m_Asset || scene == null) return;
            go.m_Scene.roots.Remove(go.m_Transform);
            go.m_Scene = scene;
            scene.roots.Add(go.m_Transform);
        }

        static List<GameObject> Subtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform c in go.m_Transform.m_Children.ToArray()) Subtree(c.gameObject, list);
            return list;
        }

        // Active state may have changed somewhere under go: bring every behaviour in line (Awake, OnEnable, OnDisable).
        internal static void HierarchyChanged(GameObject go)
        {
            foreach (GameObject g in Subtree(go, new List<GameObject>()))
                foreach (Component c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed)
                    {
                        if (!g.activeInHierarchy) StopAll(mb);
                        Refresh(mb);
                    }
        }

        internal static void AddBehaviour(MonoBehaviour mb)
        {
            behaviours.Add(mb);
            Refresh(mb);
        }

        internal static void AddBehaviourSilently(MonoBehaviour mb) => behaviours.Add(mb);

        internal static void Refresh(MonoBehaviour b)
        {
            if (b.m_Destroyed) return;
            if (deferDepth > 0) { if (!b.m_Deferred) { b.m_Deferred = true; deferred.Add(b); } return; }
            GameObject go = b.m_GameObject;
            if (!b.m_Awoken && !b.m_Dying && go.activeInHierarchy) { b.m_Awoken = true; Call(b, "Awake"); }
            bool want = b.m_Awoken && !b.m_Dying && !b.m_Destroyed && b.m_Enabled && go.activeInHierarchy;
            if (want && !b.m_On)
            {
                b.m_On = true;
                if (!b.m_Started && !b.m_Pending) { b.m_Pending = true; unstarted.Add(b); }
                Call(b, "OnEnable");
            }
            else if (!want && b.m_On)
            {
                b.m_On = false;
                Call(b, "OnDisable");
            }
        }

        static void RunStarts()
        {
            for (int round = 0; round < 100 && unstarted.Count > 0; round++)
            {
                bool any = false;
                foreach (MonoBehaviour b in unstarted.ToArray())
                {
                    if (b.m_Destroyed || b.m_Started || !b.m_On) continue;
                    b.m_Started = true;
                    any = true;
                    Call(b, "Start");
                }
                unstarted.RemoveAll(b => { bool gone = b.m_Destroyed || b.m_Started; if (gone) b.m_Pending = false; return gone; });
                if (!any) break;
            }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.m_On && b.m_Started && !b.m_Destroyed) Call(b, message);
        }

        // ---- messages ----

        static List<MethodInfo> Methods(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out var list)) return list;
            list = new List<MethodInfo>();
            var seen = new HashSet<string>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length > 1) continue;
                    if (seen.Add(ps.Length == 0 ? "" : ps[0].ParameterType.FullName)) list.Add(m);
                }
            methodCache[(type, name)] = list;
            return list;
        }

        static void Call(MonoBehaviour b, string message)
        {
            Type type = b.GetType();
            if (!messageCache.TryGetValue((type, message), out MethodInfo m))
            {
                m = Methods(type, message).Find(x => x.GetParameters().Length == 0);
                messageCache[(type, message)] = m;
            }
            if (m != null) Invoke(b, m, null);
        }

        static void Invoke(MonoBehaviour b, MethodInfo m, object[] args)
        {
            try
            {
                object r = m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null);
                if (r is IEnumerator e && b && b.m_GameObject.activeInHierarchy) StartCoroutine(b, e);
            }
            catch (Exception ex) { Debug.LogException(ex, b); }
        }

        internal static void SendMessage(GameObject go, string name, object arg, SendMessageOptions options)
        {
            bool any = false;
            if (go.activeInHierarchy)
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                    MethodInfo none = null, one = null;
                    object[] args = null;
                    foreach (MethodInfo m in Methods(mb.GetType(), name))
                    {
                        ParameterInfo[] ps = m.GetParameters();
                        if (ps.Length == 0) { none ??= m; continue; }
                        Type p = ps[0].ParameterType;
                        if (one != null) continue;
                        if (arg != null ? p.IsInstanceOfType(arg) : true) { one = m; args = new[] { arg == null && p.IsValueType ? Activator.CreateInstance(p) : arg }; }
                    }
                    MethodInfo pick = arg == null ? none ?? one : one ?? none;
                    if (pick == null) continue;
                    any = true;
                    Invoke(mb, pick, pick == none ? null : args);
                }
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            owner.m_Coroutines.Add(co);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co) => Finish(co);

        static void StopAll(MonoBehaviour mb)
        {
            foreach (Coroutine c in mb.m_Coroutines.ToArray()) Finish(c);
        }

        static void Finish(Coroutine co)
        {
            if (co.m_Done) return;
            co.m_Done = true;
            co.m_Owner.m_Coroutines.Remove(co);
            coroutines.Remove(co);
            co.m_WaitingOn?.m_Waiters.Remove(co);
            Coroutine[] waiters = co.m_Waiters.ToArray();
            co.m_Waiters.Clear();
            foreach (Coroutine w in waiters)
                if (!w.m_Done) { w.m_WaitingOn = null; Advance(w); }
        }

        static void Advance(Coroutine co)
        {
            while (true)
            {
                if (co.m_Stack.Count == 0) { Finish(co); return; }
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, co.m_Owner); Finish(co); return; }
                if (co.m_Done) return;
                if (!moved) { co.m_Stack.Pop(); continue; }
                object y = top.Current;
                co.m_Frame = frameCount;
                switch (y)
                {
                    case IEnumerator inner:
                        co.m_Stack.Push(inner);
                        continue;
                    case Coroutine other:
                        if (other.m_Done) continue;
                        co.m_Wait = Coroutine.WaitKind.Coroutine;
                        co.m_WaitingOn = other;
                        other.m_Waiters.Add(co);
                        return;
                    case WaitForSeconds w:
                        co.m_Wait = Coroutine.WaitKind.Seconds;
                        co.m_Until = Time.time + (double)w.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        co.m_Wait = Coroutine.WaitKind.EndOfFrame;
                        return;
                    // Any other yielded value, WaitForFixedUpdate included, resumes after the next
                    // frame's Update here, whereas Unity resumes a WaitForFixedUpdate right after
                    // the next physics step.
                    default:
                        co.m_Wait = Coroutine.WaitKind.NextFrame;
                        return;
                }
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.m_Done) continue;
                bool go = endOfFrame
                    ? co.m_Wait == Coroutine.WaitKind.EndOfFrame
                    : co.m_Frame < frameCount && (co.m_Wait == Coroutine.WaitKind.NextFrame
                        || co.m_Wait == Coroutine.WaitKind.Seconds && time + 1e-9 >= co.m_Until);
                if (go) Advance(co);
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float delay) => destroyQueue.Add((obj, time + delay));

        static void RunDestroys()
        {
            for (int i = 0; i < destroyQueue.Count;)
            {
                var (obj, at) = destroyQueue[i];
                if (at <= time + 1e-9) { destroyQueue.RemoveAt(i); DestroyNow(obj); }
                else i++;
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform _: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
                case Component c: DestroyComponent(c); break;
                default: obj.m_Destroyed = true; break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_Dying) return;
            List<GameObject> all = Subtree(go, new List<GameObject>());
            foreach (GameObject g in all) g.m_Dying = true;
            foreach (GameObject g in all)
                foreach (Component c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb) { StopAll(mb); Refresh(mb); }
            foreach (GameObject g in all)
                foreach (Component c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Dying) { mb.m_Dying = true; Call(mb, "OnDestroy"); StopAll(mb); }
            Transform t = go.m_Transform;
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t); else RootList(go).Remove(t);
            foreach (GameObject g in all)
            {
                g.m_Destroyed = true;
                foreach (Component c in g.m_Components) c.m_Destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.m_Dying) return;
                mb.m_Dying = true;
                StopAll(mb);
                Refresh(mb);
                if (mb.m_Awoken) Call(mb, "OnDestroy");
                StopAll(mb);
            }
            c.m_GameObject.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        // ---- scenes ----

        internal static void QueueLoad(string name, LoadSceneMode mode) => pendingLoads.Add((name, mode));

        static void LoadPendingScenes()
        {
            if (pendingLoads.Count == 0) return;
            var loads = pendingLoads.ToArray();
            pendingLoads.Clear();
            foreach (var (name, mode) in loads)
            {
                if (mode == LoadSceneMode.Single)
                    foreach (SceneData s in scenes.ToArray()) UnloadNow(s);
                var scene = new SceneData(name);
                scenes.Add(scene);
                if (mode == LoadSceneMode.Single || activeScene == null || !activeScene.loaded) activeScene = scene;
                SceneData prev = buildingScene;
                buildingScene = scene;
                deferDepth++;
                try { builders[name](); }
                catch (Exception ex) { Debug.LogException(ex); }
                finally { buildingScene = prev; deferDepth--; }
                if (deferDepth == 0) AwakeDeferred(scene);
            }
        }

        // As when Unity loads a scene: every object of it exists (fields wired) before the first Awake.
        static void AwakeDeferred(SceneData scene)
        {
            MonoBehaviour[] list = deferred.ToArray();
            deferred.Clear();
            foreach (MonoBehaviour b in list) b.m_Deferred = false;
            foreach (Transform root in scene.roots.ToArray()) if (!root.m_Destroyed) HierarchyChanged(root.gameObject);
            foreach (MonoBehaviour b in list) Refresh(b);
        }

        internal static void UnloadNow(SceneData s)
        {
            s.loaded = false;
            scenes.Remove(s);
            foreach (Transform t in s.roots.ToArray()) DestroyNow(t.gameObject);
            if (activeScene == s) activeScene = scenes.Count > 0 ? scenes[0] : null;
        }
    }

    // Scene builders: the host's stand-in for the editor's scene files. A load runs the builder at the
    // start of the next frame; the objects it makes get Awake/OnEnable only after it returns (fields wired),
    // in hierarchy order, and Start before their first Update.
    public static class Scenes
    {
        public static void Register(string name, Action build)
        {
            Engine.builders[name] = build;
        }
    }

    // Prefabs: objects made inside Build are assets (in no scene, found by no Find, sent no messages)
    // until Instantiate clones them into the world.
    public static class Prefabs
    {
        public static GameObject Build(string name, Action<GameObject> build)
        {
            Engine.prefabDepth++;
            try
            {
                var root = new GameObject(name);
                build?.Invoke(root);
                return root;
            }
            finally { Engine.prefabDepth--; }
        }
    }

    // Keys from the host.
    public static class Keys
    {
        public static void Press(KeyCode key) => Input.Press(key);
        public static void Hold(KeyCode key) => Input.Hold(key);
        public static void Release(KeyCode key) => Input.Release(key);
    }
}
