// The editor's part: registers the scenes, built in code, and loads the first one.
using StandIn;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Boot
    {
        public const string BootScene = "Boot";

        public static void Start()
        {
            Engine.Reset();
            Scenes.Register(BootScene, () => { });
            SceneManager.LoadScene(BootScene);
            Engine.Step();
        }
    }
}
