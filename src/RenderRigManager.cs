/*
 * Keeps one persistent rig of cameras, UI canvas and post effects, applies the saved render config
 * (a resolution scale plus four effect toggles) to it, and relays game and level events as its own
 * static events. GameManager events drive level hooks: a new level subscribes to ChallengeManager
 * events that refresh the UI or cut the camera, and level expiry unsubscribes them. Applying a
 * config resizes the screen and toggles effects, then raises RenderConfigChanged one frame later
 * so handlers that read the screen size see the new values. A benchmark coroutine times pairs of
 * quality and resolution, stores the best-scoring pair in PlayerData, and BenchmarkHideScreen
 * applies it once the game leaves InGame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityStandardAssets.ImageEffects;
using RenderSettings = renrovan.RenderSettings;
using RenderConfig = renrovan.RenderSettings.RenderConfig;
using QualityInfo = renrovan.RenderSettings.QualityInfo;
using ResolutionInfo = renrovan.RenderSettings.ResolutionInfo;
using CEffect.PostProcess;

public class RenderRigManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; a second instance logs an error but still replaces the first, so the last one
    /// awoken is the one returned.
    /// </summary>
    private static RenderRigManager _instance;

    public delegate void Broadcast();
    public static event Broadcast Event_RenderRigManager_RenderConfigChanged;
    public static event Broadcast Event_RenderRigManager_GameStateChanged;
    public static event Broadcast Event_RenderRigManager_NewLevel;
    public static event Broadcast Event_RenderRigManager_UnloadingLevel;
    public static event Broadcast Event_RenderRigManager_Cut;
    public static event Broadcast Event_RenderRigManager_RefreshUI;

    public CameraChase chaseCamera;
    public Canvas canvas;
    public RectTransform canvasRoot;
    public CameraUI uiCamera;
    public CameraFX fxCamera;
    public Camera finalCamera;
    public ImageFadeInOut screenFader;
    [Header("quality references")]
    public RetroUber chromatic;
    public GameObject reflection;
    public GameObject scanline;
    public FastMobileBloom bloom;
    public GameObject benchmarkCamera;
    public GameObject benchmarkUI;
    [Header("event system")]
    public EventSystem eventSystem;
    const float screenHeightDefault = 600f;

    /// <summary>
    /// Read from the EventSystem in Awake before any scaling, so UpdateEventSystem always scales
    /// from this base instead of compounding on its own output.
    /// </summary>
    private int dragThresholdOrig;

    [Header("Camera shakes")]
    public List<CameraShake> cameraShakes;

    /// <summary>
    /// Last config applied, temporary benchmark configs included; starts as the full-resolution,
    /// all-effects default and is read by UpdateEventSystem for the current scale.
    /// </summary>
    private RenderConfig current;
    /// <summary>
    /// Children of the canvas's first child, gathered in Start; LateUpdate aligns each active one
    /// to the chase camera.
    /// </summary>
    private Transform[] UIViewCanvases;
    /// <summary>
    /// Captured in Start so the aspect correction always multiplies the starting scale, not an
    /// already corrected one.
    /// </summary>
    private Vector3 reflectionScaleOrig;
    public static RenderRigManager instance
    {
        get
        {
            return _instance;
        }
    }

    bool log { get { return GameManager.instance.verboseLogBenchmarking; } }

    /// <summary>
    /// The three RenderConfigChanged handlers added here run a frame after Start's first apply, by
    /// which time UIViewCanvases and reflectionScaleOrig are set.
    /// </summary>
    private void OnEnable()
    {
        GameManager.Event_GameManager_NewLevel += OnNewActiveLevel;
        GameManager.Event_GameManager_LevelExpired += OnLevelExpired;
        GameManager.Event_GameManager_GameStateChanged += OnGameStateChanged;
        GameManager.Event_GameManager_LanguageChanged += OnLanguageChanged;
        Event_RenderRigManager_RenderConfigChanged += UpdateEventSystem;
        Event_RenderRigManager_RenderConfigChanged += UpdateChaseCamFOV;
        Event_RenderRigManager_RenderConfigChanged += UpdateReflectionOverlayScale;
    }

    void Awake()
    {
        if (_instance != null)
        {
            Debug.LogError("there's more than one instance of this singleton!!");
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);

        // Stays the default if PlayerData holds no saved config, since ApplySavedRenderConfig then
        // applies nothing.
        current = RenderSettings.GetDefaultRenderConfig();
        dragThresholdOrig = eventSystem.pixelDragThreshold;
    }

    void Start()
    {
        ApplySavedRenderConfig();
        StartCoroutine(FadeScreen(true, 0));
        UIViewCanvases = canvas.transform.GetChild(0).GetChildren();
        reflectionScaleOrig = reflection.transform.localScale;
    }

    private void OnDisable()
    {
        GameManager.Event_GameManager_NewLevel -= OnNewActiveLevel;
        GameManager.Event_GameManager_LevelExpired -= OnLevelExpired;
        GameManager.Event_GameManager_GameStateChanged -= OnGameStateChanged;
        GameManager.Event_GameManager_LanguageChanged -= OnLanguageChanged;
        Event_RenderRigManager_RenderConfigChanged -= UpdateEventSystem;
        Event_RenderRigManager_RenderConfigChanged -= UpdateChaseCamFOV;
        Event_RenderRigManager_RenderConfigChanged -= UpdateReflectionOverlayScale;
    }

    /// <summary>
    /// Hooks the new level's ChallengeManager before telling listeners, so UI refreshes are already
    /// routed when they react.
    /// </summary>
    void OnNewActiveLevel()
    {
        SubscribeToCurrentLevelEvents();
        if (Event_RenderRigManager_NewLevel != null) { Event_RenderRigManager_NewLevel(); }
    }

    /// <summary>
    /// Unhooks from ChallengeManager.instance as it is now, so it must still be the instance hooked
    /// in OnNewActiveLevel or the old handlers stay attached.
    /// </summary>
    void OnLevelExpired()
    {
        UnsubscribeFromCurrentLevelEvents();
        if (Event_RenderRigManager_UnloadingLevel != null) { Event_RenderRigManager_UnloadingLevel(); }
    }

    void OnGameStateChanged()
    {
        if (Event_RenderRigManager_GameStateChanged != null) { Event_RenderRigManager_GameStateChanged(); }
    }

    void OnLanguageChanged()
    {
        StartCoroutine(ForceLayoutRebuild(canvas.GetComponent<RectTransform>()));
    }

    /// <summary>
    /// By default waits one frame so the rebuild runs after the rest of this frame's updates;
    /// immediate rebuilds at once.
    /// </summary>
    IEnumerator ForceLayoutRebuild(RectTransform rect, bool immediate = false)
    {
        if (!immediate)
        {
            yield return null;
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
    }

    void SubscribeToCurrentLevelEvents()
    {
        ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted += OnPlayerRestarted;
        ChallengeManager.instance.Event_ChallengeManager_PlayerLapDataUpdated += RefreshUI;
        ChallengeManager.instance.Event_ChallengeManager_ChallengeIntro += RefreshUI;
        ChallengeManager.instance.Event_ChallengeManager_GravityChanged += RefreshUI;
    }

    void UnsubscribeFromCurrentLevelEvents()
    {
        ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted -= OnPlayerRestarted;
        ChallengeManager.instance.Event_ChallengeManager_PlayerLapDataUpdated -= RefreshUI;
        ChallengeManager.instance.Event_ChallengeManager_ChallengeIntro -= RefreshUI;
        ChallengeManager.instance.Event_ChallengeManager_GravityChanged -= RefreshUI;
    }

    void OnPlayerRestarted()
    {
        RefreshUI();
        Cut();
    }

    private void Cut()
    {
        if (Event_RenderRigManager_Cut != null) { Event_RenderRigManager_Cut(); }
        // Runs the camera updates and canvas alignment right after the cut broadcast, in the same
        // frame, instead of waiting for Unity's own LateUpdate.
        LateUpdate();
    }

    private void RefreshUI()
    {
        if (Event_RenderRigManager_RefreshUI != null) { Event_RenderRigManager_RefreshUI(); }
    }

    /// <summary>
    /// Chase camera first, because UpdateCanvasRotations reads its rotation from this frame.
    /// </summary>
    void LateUpdate()
    {
        chaseCamera.CustomLateUpdate();
        uiCamera.CustomLateUpdate();
        fxCamera.CustomLateUpdate();

        UpdateCanvasRotations();
    }

    private void UpdateCanvasRotations()
    {
        //we need them to have individual rotations because they're on different layers
        Quaternion invRot = Quaternion.Inverse(chaseCamera.transform.rotation);
        foreach (Transform child in UIViewCanvases)
        {
            if (child.gameObject.activeSelf)
            {
                // Rotation is only written when it is off by more than 0.2 degrees; inactive views
                // are skipped.
                float ang = Quaternion.Angle(child.localRotation, invRot);
                if (ang > 0.2f)
                {
                    child.localRotation = invRot;
                }
            }
        }
    }

    /// <summary>
    /// Defaults to a cut; the rotation argument is always Quaternion.identity.
    /// </summary>
    public void SetCameraTarget(GameObject target, bool cut = true)
    {
        chaseCamera.SetTarget(target, Quaternion.identity, cut);
    }

    public void RefreshRenderConfig()
    {
        ApplySavedRenderConfig();
    }
    private void ApplySavedRenderConfig()
    {
        // With no saved config nothing changes, and the screen keeps its current resolution and
        // effects.
        RenderConfig? cfg = PlayerData.instance.GetRenderConfig();
        if (cfg.HasValue)
        {
            RenderConfig c = cfg.Value;
            // disableRenderFX turns off all four effects but keeps the saved resolution scale.
            if (PlayerData.instance.GetSettings().disableRenderFX)
            {
                c.quality = new QualityInfo(false, false, false, false);
            }
            SetRenderConfig(c);
        }
    }

    private void SetRenderConfig(RenderConfig config, bool temporary = false)
    {
        // Temporary (benchmark) applies are logged only with verbose benchmark logging; permanent
        // ones always log.
        if (!temporary || log)
        {
            Debug.Log("Setting RenderConfig - res: " + config.resolution.scale + " quality: " + (config.quality.chromatic ? "X " : "- ") + (config.quality.reflection ? "X " : "- ") + (config.quality.scanline ? "X " : "- ") + (config.quality.bloom ? "X " : "- "));
        }
        SetResolution(config.resolution);
        SetQuality(config.quality);
        StartCoroutine(HideResolutionTransition());
        // current updates even for temporary configs, but only permanent ones raise
        // RenderConfigChanged, so drag threshold, FOV and reflection scale are not recomputed
        // during benchmarking.
        current = config;
        if (!temporary)
        {
            StartCoroutine(DelayRenderConfigChangedEvent());
        }
    }

    /// <summary>
    /// Screen.SetResolution takes effect at the end of the frame, so waiting one frame lets
    /// handlers reading Screen.width, Screen.height and dpi see the new size.
    /// </summary>
    private IEnumerator DelayRenderConfigChangedEvent()
    {
        yield return null;
        if (Event_RenderRigManager_RenderConfigChanged != null) { Event_RenderRigManager_RenderConfigChanged(); }
    }

    /// <summary>
    /// Scales from GameManager's default resolution, not the current one, and truncates: 1920x1080
    /// at 0.875 gives 1680x945, always fullscreen.
    /// </summary>
    private void SetResolution(ResolutionInfo resolution)
    {
        Resolution def = GameManager.instance.defaultScreenResolution;
        Screen.SetResolution((int)(def.width * resolution.scale), (int)(def.height * resolution.scale), true);
    }

    /// <summary>
    /// The FX camera runs if any of bloom, chromatic or scanline is on; finalCamera is enabled only
    /// together with reflection.
    /// </summary>
    private void SetQuality(QualityInfo quality)
    {
        chromatic.enabled = quality.chromatic;
        bloom.enabled = quality.bloom;
        scanline.SetActive(quality.scanline);
        fxCamera.GetComponent<Camera>().enabled = quality.bloom || quality.chromatic || quality.scanline;
        reflection.SetActive(quality.reflection);
        finalCamera.enabled = quality.reflection;
    }

    /// <summary>
    /// Shows the benchmark camera for 0.1 real seconds after each apply, then sets the benchmark
    /// camera and UI to match the benchmarking flag, so outside a benchmark both end up off.
    /// </summary>
    private IEnumerator HideResolutionTransition()
    {
        benchmarkUI.SetActive(false);
        benchmarkCamera.SetActive(true);
        yield return new WaitForSecondsRealtime(0.1f);
        benchmarkUI.SetActive(benchmarking);
        benchmarkCamera.SetActive(benchmarking && !GameManager.instance.hideBenchmarkingUI);
    }

    public void CameraShake(float magnitude, float time)
    {
        foreach (CameraShake shake in cameraShakes)
        {
            shake.Shake(magnitude, time);
        }
    }

    public Canvas GetUICanvas()
    {
        return canvas;
    }

    public RectTransform GetUICanvasRoot()
    {
        return canvasRoot;
    }

    public CameraChase GetChaseCamera()
    {
        return chaseCamera;
    }

    public CameraUI GetUICamera()
    {
        return uiCamera;
    }

    public CameraFX GetFXCamera()
    {
        return fxCamera;
    }

    /// <summary>
    /// When timeOverride is given it overrides the fade time, and debugUI cuts the fade to a fifth.
    /// The original transitionTime comes back after the fade finishes.
    /// </summary>
    public IEnumerator FadeScreen(bool faderVisible, float? timeOverride = null)
    {
        float backupTime = screenFader.transitionTime;
        if (timeOverride != null)
        {
            screenFader.transitionTime = (float)timeOverride;
        }
        else if (GameManager.instance.debugUI)
        {
            screenFader.transitionTime = backupTime * 0.2f;
        }
        screenFader.gameObject.SetActive(true);
        yield return StartCoroutine(screenFader.FadeCo(faderVisible));
        screenFader.transitionTime = backupTime;
    }

    [Header("Benchmarking")]
    public float fpsThreshold = 57f;
    public float fpsScoreCap = 59f;
    public float benchmarkDuration = 3f;
    /// <summary>
    /// Share of benchmarkDuration spent on the quick test: 3 s × 0.35 = 1.05 s.
    /// </summary>
    public float quicktestMultiplier = 0.35f;
    /// <summary>
    /// A quick-test fps strictly between these bounds is too close to call and extends the timing
    /// to the full duration.
    /// </summary>
    public float quicktestThresholdLow = 56f;
    public float quicktestThresholdHigh = 59.8f;
    /// <summary>
    /// Lowest scaled screen height the benchmark starts from; lower resolution steps are skipped.
    /// </summary>
    public float minimumScreenHeight = 600f;
    private bool benchmarking = false;
    /// <summary>
    /// Indexed [quality, resolution]: row 0 has all effects, column 0 is full resolution; new
    /// arrays each run, so untested cells keep score 0.
    /// </summary>
    private RenderConfig[,] configs;
    private float[,] results, weights, scores;
    public IEnumerator BeginBenchmark( bool beingRunAtStartup)
    {
        // Canvas raycasts stay off for the whole run, blocking UI input, and come back on after
        // the best config is saved.
        benchmarking = true;
        StartCoroutine(BenchmarkHideScreen());
        canvas.GetComponent<GraphicRaycaster>().enabled = false;

        configs = new RenderConfig[RenderSettings.DefaultQualities.Length, RenderSettings.DefaultResolutions.Length];
        results = new float[configs.GetLength(0), configs.GetLength(1)];
        weights = new float[configs.GetLength(0), configs.GetLength(1)];
        scores = new float[configs.GetLength(0), configs.GetLength(1)];

        for (int qIdx = 0; qIdx < RenderSettings.DefaultQualities.Length; qIdx++)
        {
            for (int resIdx = 0; resIdx < RenderSettings.DefaultResolutions.Length; resIdx++)
            {
                RenderConfig config = new RenderConfig(RenderSettings.DefaultResolutions[resIdx], RenderSettings.DefaultQualities[qIdx]);
                configs[qIdx, resIdx] = config;
                // Full resolution with all effects weighs 28 + 21.75 = 49.75; quarter resolution
                // with bloom only weighs 7 + 9 = 16.
                weights[qIdx, resIdx] = config.resolution.weight + config.quality.weight;
            }
        }
        
        int i = 0;
        // Starts at max quality (i = 0) and the lowest resolution (last column), then climbs.
        int j = configs.GetLength(1) - 1;

        // Skip resolutions that are too low
        while (j >= 0)
        {
            // Row 0 suffices since each column has one resolution. Example: default height 1440
            // skips 0.25 (360) and 0.375 (540) and starts at 0.5 (720).
            float scaledHeight = GameManager.instance.defaultScreenResolution.height * configs[i,j].resolution.scale;

            if (scaledHeight < minimumScreenHeight)
            {
                // At scale 1 the loop stops even when still too short, so j never drops below 0
                // before the search.
                if (configs[i, j].resolution.scale < 1f)
                {
                    if (log) { Debug.Log("skipping resolution. Screen height " + scaledHeight + " below minimum of " + minimumScreenHeight); }
                    --j;
                }
                else
                {
                    //we're at max already, and it's still too low. lets just limp along
                    if (log) { Debug.Log("Screen height " + scaledHeight + " is below minimum of " + minimumScreenHeight + " but we're at 1x."); }
                    break;
                }
            }
            else
            {
                break;
            }
        }

        // Temporary, so no RenderConfigChanged event and nothing saved.
        SetRenderConfig(configs[i, j], true);
        System.GC.Collect(); //try to not need it yet
        //wait until the player starts driving
        while (ChallengeManager.instance != null && ChallengeManager.instance.challengeState != ChallengeManager.ChallengeState.Active)
        {
            yield return null;
        }
        //wait until the track is rendered
        BenchmarkTrail trail = FindObjectOfType<BenchmarkTrail>();
        // Without a BenchmarkTrail this wait is skipped.
        if (trail)
        {
            while (!trail.YaDone()) {  yield return null; }
        }

        if (beingRunAtStartup)
        {
            yield return new WaitForSeconds(1f);
        }
        else
        {
            yield return new WaitForSeconds(0.3f);
        }


        // A pass moves one resolution up and back to max quality; a fail drops one quality row. It
        // ends when the lowest quality fails or full resolution passes. Example from column 4: a
        // pass moves to column 3 row 0; fails at rows 0 to 3 there end the run.
        while (i < configs.GetLength(0) && j >= 0) // While there are more configs to test
        {
            yield return StartCoroutine(BenchmarkConfig(configs[i,j],i,j));
            float fps = results[i, j];
            // Example: 55 fps at scale 0.75 with all effects scores 55 × 5 + 21 + 21.75 = 317.75.
            scores[i, j] = results[i, j] * RenderSettings.FPSWeight + weights[i, j];
            if (log)
            {
                Debug.Log("score: " + scores[i, j]);
            }
            if (fps > fpsThreshold)
            {
                if (log)
                {
                    Debug.Log("upping resolution AND resetting quality...");
                }
                --j;
                i = 0;
            }
            else
            {
                if(log) { Debug.Log("lowering quality..."); }
                ++i;
            }
        }

        // Untested cells keep 0, so only benchmarked configs can win; strict greater-than keeps
        // the first maximum in quality-then-resolution order.
        float maxScore = 0;
        RenderConfig best = current;
        for (int qualityIdx = 0; qualityIdx < configs.GetLength(0); qualityIdx++)
        {
            for (int resIdx = 0; resIdx < configs.GetLength(1); resIdx++)
            {
                if (scores[qualityIdx, resIdx] > maxScore)
                {
                    best = configs[qualityIdx, resIdx];
                    maxScore = scores[qualityIdx, resIdx];
                }
            }
        }
        // Only saved here; BenchmarkHideScreen applies it once the game state leaves InGame.
        PlayerData.instance.SetRenderConfig(best);
        canvas.GetComponent<GraphicRaycaster>().enabled = true;
        benchmarking = false;
    }

    private IEnumerator BenchmarkConfig(RenderConfig c, int x, int y)
    {
        // Temporary apply; the three yields after it keep the frames right after the switch out of
        // the timing.
        SetRenderConfig(c, true);

        //wait a few frames to reduce spike in application
        yield return null;
        yield return null;
        yield return null;

        int startFrameCount = Time.frameCount;
        float startTime = Time.realtimeSinceStartup;
        float timeSpan = 0;
        int frameCount = 0;

        float quickFps = 0;
        float quickTime = 0;
        float fullFps = 0;
        float fullTime = 0;

        yield return new WaitForSecondsRealtime(benchmarkDuration * quicktestMultiplier);
        timeSpan = Time.realtimeSinceStartup - startTime;
        frameCount = Time.frameCount - startFrameCount;
        quickFps = frameCount / timeSpan;
        quickTime = timeSpan;

        // Bounds are exclusive. Example: 70 frames in 1.05 s is 66.7 fps, above 59.8, so timing
        // stops; 60 frames is 57.1 fps, inside the band, so timing runs to about 3 s from the same
        // start.
        if (quickFps > quicktestThresholdLow && quickFps < quicktestThresholdHigh)
        {
            yield return new WaitForSecondsRealtime(benchmarkDuration * (1f - quicktestMultiplier));
            timeSpan = Time.realtimeSinceStartup - startTime;
            frameCount = Time.frameCount - startFrameCount;
            fullFps = frameCount / timeSpan;
            fullTime = timeSpan;
        }

        if (log)
        {
            Debug.Log("Quicktest FPS: " + quickFps.ToString("0.00") + " over: " + quickTime.ToString("0.00") + " seconds");
            if(fullFps != 0)
                Debug.Log("Fulltest FPS: " + fullFps.ToString("0.00") + " over: " + fullTime.ToString("0.00") + " seconds");
        }

        // frameCount and timeSpan hold the last window measured, the full one if it ran, else the
        // quick one; 66.7 fps is stored as 59.
        results[x, y] = Mathf.Clamp(frameCount / timeSpan, 0, fpsScoreCap);
    }

    /// <summary>
    /// Runs alongside BeginBenchmark: shows the benchmark camera unless hidden, prepares the UI
    /// visuals, hides the UI for 0.3 s while the first config loads, then shows it.
    /// </summary>
    IEnumerator BenchmarkHideScreen()
    {
        benchmarkCamera.SetActive(!GameManager.instance.hideBenchmarkingUI);
        benchmarkUI.SetActive(true);
        //load the rendure config without the benchmark ui covering it
        benchmarkUI.GetComponent<BenchmarkUI>().PrepareVisuals();
        benchmarkUI.SetActive(false);
        yield return new WaitForSecondsRealtime(0.3f);
        //show the UI after everything is loaded
        benchmarkUI.SetActive(true);

        // Stays up until the game state leaves InGame, then applies whatever config PlayerData
        // holds, normally the benchmark's pick, and takes the cover down 0.1 s later.
        while(GameManager.instance.GetGameState() == GameManager.GameState.InGame)
        {
            yield return null;
        }

        ApplySavedRenderConfig();
        yield return new WaitForSecondsRealtime(0.1f);
        benchmarkCamera.SetActive(false);
        benchmarkUI.SetActive(false);
    }

    void UpdateEventSystem() // Called when render config changes
    {
        // Example: dpi 320, referencePixelsPerUnit 100, original threshold 10 and scale 0.5 give
        // RoundToInt(3.2 × 10 × 0.5) = 16 pixels; a dpi of 0 gives 0.
        eventSystem.pixelDragThreshold = Mathf.RoundToInt(Screen.dpi / canvas.referencePixelsPerUnit * dragThresholdOrig * current.resolution.scale);
    }

    void UpdateChaseCamFOV()
    {
        float referenceAspect = 1.6f;
        float aspect = (float)Screen.width / Screen.height;
        // Narrower than 16:10 raises the multiplier in proportion: 4:3 (1.333) gives 1.6 / 1.333 =
        // 1.2; 16:10 or wider keeps 1.
        if (aspect < referenceAspect)
        {
            chaseCamera.FOVMultiplier = referenceAspect / aspect;
        }
        else
        {
            chaseCamera.FOVMultiplier = 1f;
        }
    }

    void UpdateReflectionOverlayScale()
    {
        //also constrained to the vertical axis, cuz the image is wide first
        float referenceAspect = 1.6f;
        float aspect = (float)Screen.width / Screen.height;
        // Wider than 16:10 enlarges the overlay from its starting scale: 16:9 (1.778) gives 1.778
        // / 1.6 ≈ 1.11 times.
        if (aspect > referenceAspect)
        {
            reflection.transform.localScale = reflectionScaleOrig * (aspect / referenceAspect);
        }
        else 
        {
            reflection.transform.localScale = reflectionScaleOrig;
        }
    }
}
