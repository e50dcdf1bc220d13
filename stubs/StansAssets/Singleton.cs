// Stand-in for Stan's Assets SA.Common.Pattern.Singleton<T> (plain re-implementation for the host; not the vendor's code).
using UnityEngine;

namespace SA.Common.Pattern
{
    // Like the plugin: the first Instance access puts the component on its own DontDestroyOnLoad
    // GameObject; after that object is gone (e.g. StandIn.Engine.Reset) a fresh one is made.
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<T>();
                }
                return _instance;
            }
        }
    }
}
