// Stand-in for Unity's UnityEngine.AudioSource (plain re-implementation for the host; not Unity's code).
// Data only: nothing is heard; the source keeps its volume and pitch.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
    }
}
