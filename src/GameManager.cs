// The game's own GameManager, re-created from its callers in src/ (not the original source).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Central singleton: owns the challenge table, the prefabs a level spawns, the debug switches,
/// the game state and the time scale.
/// </summary>
public class GameManager : MonoBehaviour
{
    public enum GameState { None, InGame, Credits }

    [Serializable]
    public class SupportedLanguage
    {
        public string languageName;
    }

    public static GameManager instance { get; private set; }

    public static event Action Event_GameManager_InitComplete;
    public static event Action Event_GameManager_NewLevel;
    public static event Action Event_GameManager_LevelExpired;
    public static event Action Event_GameManager_GameStateChanged;
    public static event Action Event_GameManager_LanguageChanged;

    public static bool debugLevelLoadOverrideActive;
    public static bool isArabic;
    public const string arabicLangName = "Arabic";

    public Google2u.Challenges challenges { get { return Google2u.Challenges.Instance; } }

    public GameObject player;

    public GameObject challengeManagerRef;
    public GameObject racerPrefabRef;
    public GameObject racerGhostPrefabRef;
    public GameObject backgroundManagerRef;

    public GameObject FXShockedPrefabRef;
    public GameObject FXPThrustPop;
    public GameObject FXPSpawnBurst;
    public GameObject FXPSpawnBurstSmall;
    public GameObject FXPFinishBurst;
    public GameObject FXDeath;

    public List<SupportedLanguage> supportedLanguages = new List<SupportedLanguage>();
    public Resolution defaultScreenResolution;

    public bool skipFrontEnd;
    public bool writeGhostDataToDisk;
    public bool disableAllDialogue;
    public bool obfuscatePlayerDataOnSave;
    public bool debugUI;
    public bool hideBenchmarkingUI;
    public bool verboseLogPlayerData;
    public bool verboseLogGameServices;
    public bool verboseLogBenchmarking;
    public bool verboseLogCutscenes;

    GameState gameState = GameState.None;

    void Awake()
    {
        instance = this;
    }

    public GameState GetGameState()
    {
        return gameState;
    }

    public void SetTimeScale(float scale)
    {
        Time.timeScale = scale;
    }

    public void RequestLoadChallenge(int id)
    {
        throw new NotImplementedException();
    }

    public void RequestTitleUICallback()
    {
        throw new NotImplementedException();
    }

    public void RequestChangeLanguage(string languageName)
    {
        throw new NotImplementedException();
    }

    public void LanguageUICompleteCallback()
    {
        throw new NotImplementedException();
    }

    public static void DebugInstantiate()
    {
        throw new NotImplementedException();
    }

    public static string GetString(string key, bool rtl = false)
    {
        if (isArabic) throw new NotImplementedException();
        return Localization.Get(key);
    }

    public static string FormatTime(float seconds)
    {
        throw new NotImplementedException();
    }

    public static string ParseColorTags(string s)
    {
        throw new NotImplementedException();
    }
}
