// The game's own AudioManager, re-created from its callers in src/ (not the original source).
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;

// Music and sound-effect levels: the player's volume settings (PlayerData) applied to MasterAudio,
// the music playlist, and a temporary duck of the sound effects.
public class AudioManager : MonoBehaviour
{
    public static AudioManager instance { get; private set; }

    // The duck of the sound effects (1 = not ducked), times the setting in MasterAudio's master level.
    float duck = 1f;
    Coroutine ducking;

    void Awake()
    {
        instance = this;
        PlayerData.Event_PlayerData_SettingsChanged += ApplyVolumes;
    }

    void OnDestroy()
    {
        PlayerData.Event_PlayerData_SettingsChanged -= ApplyVolumes;
    }

    void Start()
    {
        ApplyVolumes();
    }

    void ApplyVolumes()
    {
        MasterAudio.OnlyPlaylistController.PlaylistVolume = PlayerData.instance.GetMusicVolume();
        MasterAudio.MasterVolumeLevel = PlayerData.instance.GetSfxVolume() * duck;
    }

    public void ChangePlaylist(string playlist)
    {
        PlaylistController controller = MasterAudio.OnlyPlaylistController;
        if (playlist == controller.PlaylistName) return;
        controller.ChangePlaylist(playlist);
        ApplyVolumes();
    }

    public void ForceDuckSfx(float time)
    {
        DuckTo(0f, time);
    }

    public void ForceUnDuckSfx(float time)
    {
        DuckTo(1f, time);
    }

    void DuckTo(float target, float time)
    {
        if (ducking != null) StopCoroutine(ducking);
        ducking = null;
        if (time <= 0f || !isActiveAndEnabled)
        {
            duck = target;
            ApplyVolumes();
        }
        else ducking = StartCoroutine(Duck(duck, target, time));
    }

    // Real time, so a paused game still finishes the fade.
    IEnumerator Duck(float from, float to, float time)
    {
        for (float t = 0f; t < time; t += Time.unscaledDeltaTime)
        {
            duck = Mathf.Lerp(from, to, t / time);
            ApplyVolumes();
            yield return null;
        }
        duck = to;
        ApplyVolumes();
        ducking = null;
    }
}
