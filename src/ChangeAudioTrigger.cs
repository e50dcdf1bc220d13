/*
 * Switches the audio manager to the named playlist when sent Trigger, and also on enable if
 * playOnEnable is set.
 */
using UnityEngine;

public class ChangeAudioTrigger : MonoBehaviour
{
    public string playlist;
    public bool playOnEnable;

    private void OnEnable()
    {
        if (playOnEnable) ChangePlaylist();
    }

    void Trigger()
    {
        ChangePlaylist();
    }

    public void ChangePlaylist()
    {
        // With no audio manager instance the call is skipped.
        if (AudioManager.instance != null)
        {
            AudioManager.instance.ChangePlaylist(playlist);
        }
    }
}
