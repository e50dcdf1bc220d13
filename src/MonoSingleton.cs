// The game's own MonoSingleton<T>, re-created from its callers in src/ (not the original source).
using UnityEngine;

// Base of a component that exists once; Instance finds it in the loaded scenes on first use.
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null) instance = FindObjectOfType<T>();
            return instance;
        }
    }
}
