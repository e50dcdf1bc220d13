// The game's own AudioManager, re-created from its callers in src/ (not the original source).
using System;
using UnityEngine;

/// <summary>
/// Music playlists and ducking of the sound effects.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager instance { get; private set; }

    void Awake()
    {
        instance = this;
    }

    public void ChangePlaylist(string playlist)
    {
        throw new NotImplementedException();
    }

    public void ForceDuckSfx(float time)
    {
        throw new NotImplementedException();
    }

    public void ForceUnDuckSfx(float time)
    {
        throw new NotImplementedException();
    }
}
