// Stand-in for Unity's UnityEngine.AudioSource and AudioClip (plain re-implementation for the host; not Unity's code).
// Data only: nothing is heard; a playing source reports isPlaying until stopped.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        [field: System.NonSerialized] public float time { get; set; }
        [field: System.NonSerialized] public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; time = 0f; }
        public void Stop() { isPlaying = false; time = 0f; }
    }
}
