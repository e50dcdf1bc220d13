/*
 * Plays a MasterAudio sound group on enable or when it receives a Trigger message, optionally
 * following this transform. It keeps the playing variation only when it must stop that sound on
 * disable.
 */
using System.Collections;
using UnityEngine;
using DarkTonic.MasterAudio;

public class PlaySoundTrigger : MonoBehaviour {

    [SoundGroup]
    public string sound;

    public bool playOnEnable;

    public bool stopOnDisable;
    public bool followTransform;

    private SoundGroupVariation snd;

    private void OnEnable() {
        if (playOnEnable) {
            // If MasterAudio is not ready yet, a coroutine waits frame by frame and plays the
            // sound once it is.
            if (!MasterAudio.SoundsReady) {
                StartCoroutine(WaitForMasterAudio());
                return;
            }

            PlaySound();
        }
    }

    private void OnDisable() {
        if (stopOnDisable && snd != null) {
            snd.Stop(false, false);
        }
    }

    private void Trigger() {
        PlaySound();
    }

    public void PlaySound() {
        // Only the non-forget calls return a result. The variation is therefore stored only in
        // this branch, which is the one OnDisable needs to stop it.
        if (stopOnDisable) {
            PlaySoundResult result;

            if (followTransform) {
                result = MasterAudio.PlaySound3DFollowTransform(sound, transform);
            } else {
                result = MasterAudio.PlaySound(sound);
            }

            snd = result.ActingVariation;
        } else {
            if (followTransform) {
                MasterAudio.PlaySound3DAtTransformAndForget(sound, transform);
            } else {
                MasterAudio.PlaySoundAndForget(sound);
            }
        }
    }

    private IEnumerator WaitForMasterAudio() {
        while (!MasterAudio.SoundsReady) {
            yield return null;
        }

        PlaySound();
    }
}
