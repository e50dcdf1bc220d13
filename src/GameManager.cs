// The game's own GameManager, re-created from its callers in src/ (not the original source).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using CUL.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

// Central singleton of the boot scene: the challenge table, the prefabs a level spawns, the debug
// switches, the language, and the game state as the player moves through the front end (language
// choice on first launch, title, galaxy map, credits) and into a challenge through LevelManager.
public class GameManager : MonoBehaviour
{
    public enum GameState { Boot, Language, Title, GalaxyMap, Credits, InGame }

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

    public const string bootSceneName = "Boot";
    public const string languageView = "LanguageUI";
    public const string titleView = "TitleUI";
    public const string galaxyView = "GalaxyUI";
    public const string creditsView = "CreditsUI";
    public const string racingView = "RacingUI";

    // Highlight colour of <c>...</> tags (the themes carry no UI colour).
    const string highlightColour = "#FFD200";

    // Set by DebugInstantiate: the level scene that was open when the boot scene was missing.
    static string debugLevelName;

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

    // One entry per language column of the strings file, in its order.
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

    GameState gameState = GameState.Boot;
    bool creditsPending;

    void Awake()
    {
        instance = this;
        supportedLanguages.Clear();
        foreach (string language in Localization.knownLanguages)
            supportedLanguages.Add(new SupportedLanguage { languageName = language });
    }

    void OnEnable()
    {
        StoryManager.Event_StoryManager_ChapterChange += OnChapterChange;
    }

    void OnDisable()
    {
        StoryManager.Event_StoryManager_ChapterChange -= OnChapterChange;
    }

    // Runs one frame after the scene's Awake and Start calls, so every manager is up.
    IEnumerator Start()
    {
        yield return null;

        string saved = PlayerData.instance.GetLanguage();
        SetLanguage(saved != null && IsSupported(saved) ? saved : supportedLanguages[0].languageName);

        if (Event_GameManager_InitComplete != null) Event_GameManager_InitComplete();

        debugLevelLoadOverrideActive = debugLevelName != null;
        if (debugLevelLoadOverrideActive)
        {
            string level = debugLevelName;
            debugLevelName = null;
            yield return StartCoroutine(LoadChallenge(IndexOfScene(level), level));
            yield break;
        }

        // No render config saved yet: the benchmark picks one before the front end shows; its
        // screen stays up while the game is InGame.
        if (PlayerData.instance.GetRenderConfig() == null)
        {
            SetGameState(GameState.InGame);
            yield return StartCoroutine(RenderRigManager.instance.BeginBenchmark(true));
        }

        if (skipFrontEnd) ShowView(galaxyView, GameState.GalaxyMap);
        else if (saved == null) ShowLanguageView(true);
        else ShowView(titleView, GameState.Title);
        yield return StartCoroutine(RenderRigManager.instance.FadeScreen(false));
    }

    public GameState GetGameState()
    {
        return gameState;
    }

    void SetGameState(GameState state)
    {
        if (state == gameState) return;
        gameState = state;
        Debug.Log("GameManager: " + state);
        if (Event_GameManager_GameStateChanged != null) Event_GameManager_GameStateChanged();
    }

    void ShowView(string view, GameState state)
    {
        SetGameState(state);
        UINavigationController.Instance.PushView(view);
    }

    void ShowLanguageView(bool isOnStartup)
    {
        UINavigationController.Instance.CachedUIViews[languageView].GetComponent<LanguageUIController>().SetContext(isOnStartup);
        ShowView(languageView, GameState.Language);
    }

    public void SetTimeScale(float scale)
    {
        Time.timeScale = scale;
    }

    // ---- front end (button callbacks) ----

    public void LanguageUICompleteCallback()
    {
        ShowView(titleView, GameState.Title);
    }

    public void RequestTitleUICallback()
    {
        ShowView(titleView, GameState.Title);
    }

    public void RequestGalaxyUICallback()
    {
        ShowView(galaxyView, GameState.GalaxyMap);
    }

    public void RequestCreditsUICallback()
    {
        ShowView(creditsView, GameState.Credits);
    }

    public void RequestLanguageUICallback()
    {
        ShowLanguageView(false);
    }

    // ---- language ----

    public void RequestChangeLanguage(string languageName)
    {
        if (!IsSupported(languageName)) return;
        SetLanguage(languageName);
        PlayerData.instance.SetLanguage(languageName);
        if (Event_GameManager_LanguageChanged != null) Event_GameManager_LanguageChanged();
    }

    void SetLanguage(string languageName)
    {
        Localization.language = languageName;
        isArabic = languageName == arabicLangName;
        Debug.Log("GameManager: language " + languageName);
    }

    bool IsSupported(string languageName)
    {
        return supportedLanguages.Exists(l => l.languageName == languageName);
    }

    // The string of the current language; rtl asks for Arabic text prepared for right-to-left
    // display by the Arabic support library.
    public static string GetString(string key, bool rtl = false)
    {
        string s = Localization.Get(key);
        if (isArabic && rtl) s = ArabicSupport.ArabicFixer.FixNumbers(s);
        return s;
    }

    // Minutes, seconds and milliseconds, e.g. 83.4567 -> "1:23.457"; negative times show as zero.
    public static string FormatTime(float seconds)
    {
        int ms = Mathf.RoundToInt(Mathf.Max(0f, seconds) * 1000f);
        return string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}.{2:000}", ms / 60000, ms / 1000 % 60, ms % 1000);
    }

    // The strings mark highlighted parts as <c>...</>; TextMesh Pro takes <color=#RRGGBB>...</color>.
    public static string ParseColorTags(string s)
    {
        return s.Replace("<c>", "<color=" + highlightColour + ">").Replace("</>", "</color>");
    }

    // ---- challenges ----

    public void RequestLoadChallenge(int id)
    {
        if (gameState == GameState.InGame) return;
        StartCoroutine(LoadChallenge(id, null));
    }

    IEnumerator LoadChallenge(int id, string debugScene)
    {
        SetGameState(GameState.InGame);
        yield return StartCoroutine(RenderRigManager.instance.FadeScreen(true));
        LevelManager levelManager = LevelManager.instance;
        levelManager.Event_LevelManager_LoadComplete += OnLevelLoaded;
        levelManager.Event_LevelManager_Finished += OnLevelFinished;
        if (debugScene != null) levelManager.LoadDebug(id, debugScene);
        else levelManager.Load(id);
    }

    void OnLevelLoaded()
    {
        LevelManager.instance.Event_LevelManager_LoadComplete -= OnLevelLoaded;
        player = LevelManager.instance.player;
        RenderRigManager.instance.SetCameraTarget(player);
        UINavigationController.Instance.PushView(racingView);
        if (Event_GameManager_NewLevel != null) Event_GameManager_NewLevel();
        StartCoroutine(RenderRigManager.instance.FadeScreen(false));
    }

    void OnLevelFinished()
    {
        LevelManager.instance.Event_LevelManager_Finished -= OnLevelFinished;
        StartCoroutine(ExpireLevel(LevelManager.instance));
    }

    IEnumerator ExpireLevel(LevelManager levelManager)
    {
        yield return StartCoroutine(RenderRigManager.instance.FadeScreen(true));
        if (Event_GameManager_LevelExpired != null) Event_GameManager_LevelExpired();
        RenderRigManager.instance.SetCameraTarget(null);
        player = null;
        // LevelManager moved itself into the level scene; it stays with the boot scene.
        SceneManager.MoveGameObjectToScene(levelManager.gameObject, gameObject.scene);
        levelManager.Unload();
        if (creditsPending)
        {
            creditsPending = false;
            ShowView(creditsView, GameState.Credits);
        }
        else ShowView(galaxyView, GameState.GalaxyMap);
        yield return StartCoroutine(RenderRigManager.instance.FadeScreen(false));
    }

    // Reaching the Epilogue ends the main story: the credits follow the challenge.
    void OnChapterChange(StoryManager.Chapter chapter)
    {
        if (chapter == StoryManager.Chapter.Epilogue) creditsPending = true;
    }

    int IndexOfScene(string sceneName)
    {
        for (int i = 0; i < challenges.Rows.Count; i++)
            if (challenges.Rows[i]._SceneName == sceneName) return i;
        return 0;
    }

    // A level scene opened on its own (RacerStartMarker.Start) with no boot scene: load the boot
    // scene in its place; GameManager then reloads that level through LevelManager.
    public static void DebugInstantiate()
    {
        if (instance != null) return;
        debugLevelName = SceneManager.GetActiveScene().name;
        SceneManager.LoadScene(bootSceneName);
    }
}
