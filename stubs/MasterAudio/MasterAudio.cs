// Stand-in for Dark Tonic's MasterAudio (plain re-implementation for the host; not Dark Tonic's code).
// Plays nothing: it logs "MasterAudio: play <group>", keeps one hidden object per sound group with
// reusable variation children, and keeps the volumes it is given (each sound's own times the master level).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public static class MasterAudio
    {
        static GameObject root;
        static readonly Dictionary<string, MasterAudioGroup> groups = new Dictionary<string, MasterAudioGroup>();
        static PlaylistController playlistController;
        static float masterVolume = 1f;

        public static bool SoundsReady => true;

        // The master sound-effect level: a sound's volume is its own times this, sounds still held included.
        public static float MasterVolumeLevel
        {
            get => masterVolume;
            set
            {
                masterVolume = value;
                foreach (MasterAudioGroup g in groups.Values)
                    if (g != null)
                        foreach (SoundGroupVariation v in g.GetComponentsInChildren<SoundGroupVariation>(true))
                            if (v.playing) v.AdjustVolume(v.ownVolume);
            }
        }

        public static PlaylistController OnlyPlaylistController
        {
            get
            {
                CheckRoot();
                return playlistController;
            }
        }

        // A destroyed root means the engine was reset: build the hidden objects again.
        static void CheckRoot()
        {
            if (root != null) return;
            groups.Clear();
            root = new GameObject("~MasterAudio");
            UnityEngine.Object.DontDestroyOnLoad(root);
            playlistController = root.AddComponent<PlaylistController>();
        }

        public static MasterAudioGroup GrabGroup(string sType)
        {
            CheckRoot();
            if (groups.TryGetValue(sType, out MasterAudioGroup g) && g != null) return g;
            var go = new GameObject(sType);
            go.transform.SetParent(root.transform, false);
            g = go.AddComponent<MasterAudioGroup>();
            groups[sType] = g;
            return g;
        }

        static PlaySoundResult Play(string sType, float volumePercentage, float? pitch, Transform at, bool keep)
        {
            if (string.IsNullOrEmpty(sType))
            {
                Debug.Log("MasterAudio: no sound group given");
                return null;
            }
            Debug.Log("MasterAudio: play " + sType);
            // A forgotten sound takes a variation too, but does not hold it.
            SoundGroupVariation v = GrabGroup(sType).FreeVariation();
            v.playing = keep;
            v.AdjustVolume(volumePercentage);
            if (pitch.HasValue) v.VarAudio.pitch = pitch.Value;
            if (at != null) v.transform.position = at.position;
            return new PlaySoundResult { SoundPlayed = true, ActingVariation = keep ? v : null };
        }

        public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f)
            => Play(sType, volumePercentage, null, null, true);

        public static PlaySoundResult PlaySound3DFollowTransform(string sType, Transform sourceTrans)
            => Play(sType, 1f, null, sourceTrans, true);

        public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null)
            => Play(sType, volumePercentage, pitch, null, false) != null;

        public static bool PlaySound3DFollowTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f)
            => Play(sType, volumePercentage, null, sourceTrans, false) != null;

        public static bool PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans)
            => Play(sType, 1f, null, sourceTrans, false) != null;

        public static void StopPlaylist()
        {
            Debug.Log("MasterAudio: stop playlist");
        }
    }

    public class PlaySoundResult
    {
        public bool SoundPlayed { get; set; }
        public SoundGroupVariation ActingVariation { get; set; }
    }

    // One sound group: its children are the variations handed out by PlaySound.
    public class MasterAudioGroup : MonoBehaviour
    {
        internal SoundGroupVariation FreeVariation()
        {
            foreach (SoundGroupVariation v in GetComponentsInChildren<SoundGroupVariation>(true))
                if (!v.playing) return v;
            var go = new GameObject(name + " " + (transform.childCount + 1));
            go.transform.SetParent(transform, false);
            go.AddComponent<AudioSource>();
            return go.AddComponent<SoundGroupVariation>();
        }
    }
}
