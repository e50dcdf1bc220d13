// Stand-in for Dark Tonic's MasterAudio PlaylistController (plain re-implementation for the host; not Dark Tonic's code).
using System;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class PlaylistController : MonoBehaviour
    {
        public float PlaylistVolume { get; set; } = 1f;
        public string PlaylistName { get; private set; }

        public void ChangePlaylist(string playlistName)
        {
            PlaylistName = playlistName;
            Debug.Log("MasterAudio: playlist " + playlistName);
        }

        // Fades on unscaled time, so a fade still ends while the game is paused.
        public void FadeToVolume(float targetVolume, float fadeTime, Action callback = null)
        {
            LeanTween.value(gameObject, PlaylistVolume, targetVolume, fadeTime)
                .setIgnoreTimeScale(true)
                .setOnUpdate((float v) => PlaylistVolume = v)
                .setOnComplete(() => callback?.Invoke());
        }
    }
}
