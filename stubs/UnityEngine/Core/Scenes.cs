// Stand-in for Unity's UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode) (plain re-implementation for the host; not Unity's code).
// Scenes are built by code the host registers with StandIn.Scenes.Register(name, build); a load runs
// at the start of the next frame.
using StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    /// <summary>
    /// This stub offers only name and isLoaded, with no IsValid, buildIndex, GetRootGameObjects or
    /// == operator as in Unity, so scenes are compared with Equals, which matches on the same scene
    /// data.
    /// </summary>
    public struct Scene
    {
        internal readonly SceneData m_Data;
        internal Scene(SceneData data) { m_Data = data; }

        public string name => m_Data?.name;
        public bool isLoaded => m_Data != null && m_Data.loaded;

        public override bool Equals(object o) => o is Scene s && s.m_Data == m_Data;
        public override int GetHashCode() => m_Data?.GetHashCode() ?? 0;
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Engine.builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            Engine.QueueLoad(sceneName, mode);
        }

        public static bool UnloadScene(string sceneName)
        {
            Scene s = GetSceneByName(sceneName);
            if (!s.isLoaded) { Debug.LogError("Scene to unload is invalid: " + sceneName); return false; }
            Engine.UnloadNow(s.m_Data);
            return true;
        }

        public static Scene GetActiveScene() => new Scene(Engine.activeScene);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.m_Data == Engine.DontDestroyScene) return false;
            Engine.activeScene = scene.m_Data;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData s in Engine.scenes) if (s.loaded && s.name == name) return new Scene(s);
            return default;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null) { Debug.LogError("Gameobject is not a root in a scene"); return; }
            if (scene.isLoaded) Engine.MoveToScene(go, scene.m_Data);
        }
    }
}
