// Stand-in for Dark Tonic's MasterAudio SoundGroupVariation (plain re-implementation for the host; not Dark Tonic's code).
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class SoundGroupVariation : MonoBehaviour
    {
        internal bool playing;
        internal float ownVolume;

        public AudioSource VarAudio => GetComponent<AudioSource>();

        public void AdjustVolume(float volumePercentage)
        {
            ownVolume = volumePercentage;
            VarAudio.volume = volumePercentage * MasterAudio.MasterVolumeLevel;
        }

        public void Stop(bool stopEndDetection = false, bool skipLinked = false)
        {
            if (playing) Debug.Log("MasterAudio: stop " + transform.parent.name);
            playing = false;
        }
    }
}
