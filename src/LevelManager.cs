using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class LevelManager : MonoBehaviour
{
    // Singleton-ish design pattern
    static LevelManager _instance;
    public static LevelManager instance { get { return _instance; } }

    public delegate void Broadcast();
    /// <summary>
    /// Event triggered when requested level has started loading
    /// </summary>
    public event Broadcast Event_LevelManager_LoadStarted;
    /// <summary>
    /// Event triggered when requested level has completed loading
    /// </summary>
    public event Broadcast Event_LevelManager_LoadComplete;
    /// <summary>
    /// Event triggered when player has finished a level
    /// </summary>
    public event Broadcast Event_LevelManager_Finished;

    /// <summary>
    /// State of the requested level.
    /// </summary>
    public enum LevelState
    {
        NONE,
        Loading,
        Ready,
        Finished
    }
    /// <summary>
    /// The setter always runs ConfigureLevelState, so every assignment (even to the same state)
    /// fires that state's event.
    /// </summary>
    LevelState _levelState = LevelState.NONE;
    public LevelState levelState {
        get { return _levelState; }
        private set {
            _levelState = value;
            ConfigureLevelState();
        }
    }

    /// <summary>
    /// Used to configure the state of the level and broadcasting corresponding events.
    /// </summary>
    void ConfigureLevelState() {
        switch (_levelState) {
            case LevelState.NONE:
                // a null operation to avoid cases from being left unhandled.
                break;
            case LevelState.Loading:
                if (Event_LevelManager_LoadStarted != null) {
                    Event_LevelManager_LoadStarted();
                }
                break;
            case LevelState.Ready:
                if (Event_LevelManager_LoadComplete != null) {
                    Event_LevelManager_LoadComplete();
                }
                break;
            case LevelState.Finished:
                if (Event_LevelManager_Finished != null) {
                    Event_LevelManager_Finished();
                }
                break;
        }
    }

    /// <summary>
    /// The scene name for the level that has been loaded, if applicable.
    /// </summary>
    [HideInInspector]
    public string sceneName;
    /// <summary>
    /// The Challenge Manager instance that successfully spawned in our level.
    /// </summary>
    [HideInInspector]
    public ChallengeManager challengeManager;
    /// <summary>
    /// The Racer instance that successfully spawned in our level.
    /// </summary>
    [HideInInspector] public GameObject player;
    /// <summary>
    /// The marker where the Player Racer instance is to begin the level.
    /// </summary>
    GameObject playerStart;

    void OnEnable()
    {
    }

    void Awake()
    {
        // A second instance only logs an error, then replaces the first as the static instance.
        if (_instance != null) { Debug.LogError("Multiple simultaneous Level Managers exist!"); }
        _instance = this;
    }

    void OnDisable()
    {
        // Disabling any instance clears the static reference, even if it is not the current one.
        _instance = null;
    }

    /// <summary>
    /// Method exposed to allow loading of a level from a challenge index, delegates to the LoadLevel coroutine.
    /// </summary>
    /// <param name="challengeIndex">Index of the challenge to load the level of.</param>
    public void Load(int challengeIndex) {
        StartCoroutine(LoadLevel(challengeIndex));
    }

    /// <summary>
    /// Method to accessed during debugging sessions of levels to bypass challenge index references.
    /// </summary>
    /// <param name="challengeIndex">Index of the corresponding challenge.</param>
    /// <param name="levelName">Name of the level to override to.</param>
    public void LoadDebug(int challengeIndex, string levelName) {
        StartCoroutine(LoadLevel(challengeIndex, levelName));
    }

    /// <summary>
    /// Unload the currently loaded level scene.
    /// </summary>
    public void Unload() {
        // sceneName stays set after unloading, so calling this twice unloads the same name again.
        if (sceneName != null) {
            SceneManager.UnloadScene(sceneName);
        }
    }

    /// <summary>
    /// The delegated coroutine that loads, spawns and initialises a level from a challenge manager reference.
    /// </summary>
    /// <param name="challengeIndex">The index of the challenge from GameManager's Challenge Database.</param>
    /// <param name="debugLevelOverride">Debug override for the scene to load.</param>
    IEnumerator LoadLevel(int challengeIndex, string debugLevelOverride = null) {
        // Set read state
        levelState = LevelState.Loading;

        // Official level scene name
        sceneName = GameManager.instance.challenges.Rows[challengeIndex]._SceneName;
        // Override for debugging purposes
        if (debugLevelOverride != null) { sceneName = debugLevelOverride; }

        // Start loading scene
        SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
        // LoadScene completes only on the next frame, so the scene cannot be found or made active
        // until after this yield.
        yield return null;
        // Make scene active to play within
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
        // Move LevelManager to scene to avoid destruction
        SceneManager.MoveGameObjectToScene(this.gameObject, SceneManager.GetActiveScene());

        // Create ChallengeManager
        SpawnChallengeManager(challengeIndex);
        // Find our starting marker from the loaded level
        playerStart = GameObject.Find("RacerStartMarker");

        // Create Player
        SpawnPlayer();
        // Create Ghost assets
        SpawnGhost();
        // Create Background scene assets
        SpawnBackgroundManager();

        levelState = LevelState.Ready;
    }

    /// <summary>
    /// Spawns the ChallengeManager and initialises it to the challenge index.
    /// </summary>
    /// <param name="index">Index of the requested challenge.</param>
    void SpawnChallengeManager(int index) {
        GameObject manager = Instantiate<GameObject>(GameManager.instance.challengeManagerRef);
        challengeManager = manager.GetComponent<ChallengeManager>();
        // Setup after creation
        challengeManager.InitChallenge(index);

        // Subscribe to finished event on the manager as close as our destination.
        challengeManager.Event_ChallengeManager_ChallengeFinished += OnFinished;
    }

    /// <summary>
    /// Spawns our main player component at the challenge's start marker.
    /// </summary>
    void SpawnPlayer() {
        // The start marker must have been found first; Find returns null if the level lacks
        // "RacerStartMarker".
        player = Instantiate<GameObject>(GameManager.instance.racerPrefabRef, playerStart.transform.position, playerStart.transform.rotation);
        player.GetComponent<Racer>().SetStartPosition(playerStart.transform.position, playerStart.transform.rotation);
    }

    /// <summary>
    /// Spawns the ghost component from stored history, or a non replaying ghost.
    /// </summary>
    void SpawnGhost() {
        // This is the challenge's own list, so adding the placeholder below changes the stored
        // data, and later loads see one entry.
        List<string> ghosts = challengeManager.challenge._GhostData;
        if (ghosts.Count == 0) {
            // An empty name gives one ghost with no replay, so a level always has at least one
            // ghost.
            ghosts.Add(string.Empty);
        }

        foreach (string ghostName in ghosts) {
            GameObject ghost = Instantiate<GameObject>(GameManager.instance.racerGhostPrefabRef, playerStart.transform.position, playerStart.transform.rotation);
            ghost.GetComponent<Racer>().SetStartPosition(playerStart.transform.position, playerStart.transform.rotation);
            ghost.GetComponent<Ghost>().replayName = ghostName;
        }
    }

    /// <summary>
    /// Spawn our background pieces.
    /// </summary>
    void SpawnBackgroundManager() {
        Instantiate<GameObject>(GameManager.instance.backgroundManagerRef);
    }

    #region Events triggered
    /// <summary>
    /// Callback for our internal event mechanism.
    /// </summary>
    void OnFinished() {
        levelState = LevelState.Finished;
    }
    #endregion
}
