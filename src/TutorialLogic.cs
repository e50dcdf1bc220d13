/*
 * Scripts the tutorial level. After the level loads it hides the exit and particles. Once the
 * challenge becomes active, one coroutine locks input, plays a materialise effect, returns control
 * and flashes the theme. It then teaches turning and braking through timed holds with UI progress
 * and sounds. After that it reveals the exit and plays the find-exit cutscene through the shared
 * CutsceneTrigger. A hint coroutine then replays later cutscenes until the challenge finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using CUL.UI;

public class TutorialLogic : MonoBehaviour
{
    public GameObject exit;
    public GameObject FXMaterialise;
    public GameObject ps;
    public CutsceneTrigger ct;
    [DarkTonic.MasterAudio.SoundGroup] public string materialiseSound;
    [DarkTonic.MasterAudio.SoundGroup] public string materialise2Sound;
    [DarkTonic.MasterAudio.SoundGroup] public string tutorialPressSound;
    [DarkTonic.MasterAudio.SoundGroup] public string tutorialProgressSound;
    [DarkTonic.MasterAudio.SoundGroup] public string tutorialCompleteSound;

    /// <summary>
    /// The enumerator is kept so KillHint can stop this exact coroutine.
    /// </summary>
    private IEnumerator hintCo;

    void OnEnable()
    {
        // There is no null check here, so a level manager must exist on enable.
        LevelManager.instance.Event_LevelManager_LoadComplete += OnLoadComplete;
    }

    void OnLoadComplete()
    {
        LevelManager.instance.Event_LevelManager_LoadComplete -= OnLoadComplete;
        // Begin is hooked only after loading, and each handler removes itself, so the sequence
        // starts once per load.
        ChallengeManager.instance.Event_ChallengeManager_ChallengeActive += Begin;
        exit.SetActive(false);
        ps.SetActive(false);
    }

    void Begin()
    {
        ChallengeManager.instance.Event_ChallengeManager_ChallengeActive -= Begin;
        StartCoroutine(Logic());
    }

    IEnumerator Logic()
    {
        DisablePlayer();
        Racer racer = GameManager.instance.player.GetComponent<Racer>();
        ControlState controls = racer.controls;
        RacingUIController racingUI = UINavigationController.Instance.CachedUIViews["RacingUI"].GetComponent<RacingUIController>();

        yield return null;
        racer.GetComponent<Rigidbody2D>().velocity = Vector2.zero;

        // materialise!
        ps.SetActive(true);
        MasterAudio.PlaySoundAndForget(materialiseSound);
        // Timeline: the sound plays at 0 s, the effect starts at 0.9 s, and the burst and return
        // of control come at 3.1 s, while the 3.5 s effect runs until 4.4 s. All these waits use
        // scaled time.
        yield return new WaitForSeconds(0.9f);
        StartCoroutine(MaterialiseAnim(3.5f));
        yield return new WaitForSeconds(2.2f);
        racer.CreateFXPSpawnBurst();

        MasterAudio.PlaySoundAndForget(materialise2Sound);
        EnablePlayer();
        yield return new WaitForSeconds(0.75f);

        // disco!
        ThemeManager.instance.LerpToTheme("tutFlash", 0.2f, false);
        yield return new WaitForSeconds(0.2f);
        ThemeManager.instance.LerpToTheme("tut", 3.0f, false);
        yield return new WaitForSeconds(2.75f);

        // tutorial: turn left and right
        float turnLeftTimer = 0.9f;
        float turnRightTimer = 0.9f;
        racingUI.Tutorial_ShowTurnLeft(true);
        racingUI.Tutorial_ShowTurnRight(true);
        bool leftLastFrame = false;
        bool rightLastFrame = false;
        bool brakeLastFrame = false;

        MasterAudio.PlaySoundAndForget(tutorialProgressSound);

        // The loop runs until both timers drop below zero.
        while (turnLeftTimer >= 0.0f || turnRightTimer >= 0.0f)
        {
            // Once a side's timer is below zero this branch is skipped, so its highlight turns off
            // even while the player still holds it.
            if (turnLeftTimer >= 0.0f && controls.Accelerate && controls.Left)
            {
                // The press sound plays only on the first frame of a hold, tracked by
                // leftLastFrame.
                if(!leftLastFrame) MasterAudio.PlaySoundAndForget(tutorialPressSound);
                turnLeftTimer -= Time.deltaTime;
                racingUI.Tutorial_TurnLeftHighlight(true);
                leftLastFrame = true;
                // Progress falls from 1 toward 0: after 0.45 s held it is 0.5, and it dips
                // slightly below 0 on the final frame.
                racingUI.Tutorial_SetProgressL(turnLeftTimer / 0.9f);
                // The progress sound plays on every frame the input is held.
                MasterAudio.PlaySoundAndForget(tutorialProgressSound);
                if (turnLeftTimer < 0.0f) racingUI.Tutorial_ShowTurnLeft(false);
            }
            else
            {
                racingUI.Tutorial_TurnLeftHighlight(false);
                leftLastFrame = false;
            }

            if (turnRightTimer >= 0.0f && controls.Accelerate && controls.Right)
            {
                if (!rightLastFrame) MasterAudio.PlaySoundAndForget(tutorialPressSound);
                turnRightTimer -= Time.deltaTime;
                racingUI.Tutorial_TurnRightHighlight(true);
                rightLastFrame = true;
                racingUI.Tutorial_SetProgressR(turnRightTimer / 0.9f);
                MasterAudio.PlaySoundAndForget(tutorialProgressSound);
                if (turnRightTimer < 0.0f) racingUI.Tutorial_ShowTurnRight(false);
            }
            else
            {
                racingUI.Tutorial_TurnRightHighlight(false);
                rightLastFrame = false;
            }

            yield return null;
        }

        MasterAudio.PlaySoundAndForget(tutorialCompleteSound);
        yield return new WaitForSeconds(2.5f);

        // tutorial: brake
        float totalBrakeTime = 1.35f;
        float brakeTimer = totalBrakeTime;
        racingUI.Tutorial_ShowBrake(true);
        MasterAudio.PlaySoundAndForget(tutorialProgressSound);

        // Braking here means releasing accelerate; brakeLastFrame tracks whether the brake was
        // held.
        while (brakeTimer >= 0.0f)
        {
            if (!controls.Accelerate)
            {
                if (!brakeLastFrame) MasterAudio.PlaySoundAndForget(tutorialPressSound);
                brakeTimer -= Time.deltaTime;
                racingUI.Tutorial_BrakeHighlight(true);
                brakeLastFrame = true;
                // After 0.675 s of braking the progress is 0.5.
                racingUI.Tutorial_SetProgressBrake(brakeTimer / totalBrakeTime);
                MasterAudio.PlaySoundAndForget(tutorialProgressSound);
            }
            else
            {
                racingUI.Tutorial_BrakeHighlight(false);
                brakeLastFrame = false;
            }

            yield return null;
        }

        MasterAudio.PlaySoundAndForget(tutorialCompleteSound);
        racingUI.Tutorial_ShowBrake(false);
        yield return new WaitForSeconds(1.00f);

        ////////////// play first cutscene

        // show exit
        exit.SetActive(true);
        // The exit is activated first because its Trigger starts a coroutine, and Unity cannot
        // start one on an inactive object.
        exit.GetComponent<TutorialExit>().Trigger();
        // Reset clears fired; without it TriggerCo on the shared trigger would return at once.
        ct.Reset();
        ct.cutscene = "Tutorial_FindExit";
        // Waiting here covers the whole cutscene, including any time stop.
        yield return StartCoroutine(ct.TriggerCo());
        // start repeat cutscene loop
        hintCo = Hint();
        StartCoroutine(hintCo);
        ChallengeManager.instance.Event_ChallengeManager_ChallengeFinished += KillHint;
    }

    IEnumerator Hint()
    {
        // Each hint plays 20 s of scaled time after the previous cutscene ends. After the third,
        // the coroutine finishes.
        string[] cutscenes = { "Tutorial_FindExit2", "Tutorial_FindExit3", "Tutorial_FindExit4" };
        foreach (var cutscene in cutscenes)
        {
            yield return new WaitForSeconds(20.0f);
            ct.Reset();
            ct.cutscene = cutscene;
            yield return StartCoroutine(ct.TriggerCo());
        }
    }

    void KillHint()
    {
        ChallengeManager.instance.Event_ChallengeManager_ChallengeFinished -= KillHint;
        // The check covers the case where the hint coroutine was never created.
        if (hintCo != null)
        {
            StopCoroutine(hintCo);
        }
    }

    /// <summary>
    /// DisablePlayer and EnablePlayer set the same three input switches to opposite values.
    /// </summary>
    void DisablePlayer()
    {
        var racer = GameManager.instance.player.GetComponent<Racer>();
        InputHandler inputHandler = racer.GetComponent<InputHandler>();
        var racingUI = UINavigationController.Instance.CachedUIViews["RacingUI"].GetComponent<RacingUIController>();
        inputHandler.SetIgnoreInput(true);
        inputHandler.SetInputState(true, true);
        racingUI.SetIgnoreInput(true);
    }
    void EnablePlayer()
    {
        var racer = GameManager.instance.player.GetComponent<Racer>();
        InputHandler inputHandler = racer.GetComponent<InputHandler>();
        var racingUI = UINavigationController.Instance.CachedUIViews["RacingUI"].GetComponent<RacingUIController>();
        inputHandler.SetIgnoreInput(false);
        inputHandler.SetInputState(false, false);
        racingUI.SetIgnoreInput(false);
    }
    /// <summary>
    /// _Strength ramps from 0 to just under 1 over the given time while the texture scrolls; at
    /// 1.75 s of a 3.5 s run it is 0.5. The effect object is then destroyed.
    /// </summary>
    IEnumerator MaterialiseAnim(float time)
    {
        Material mat = FXMaterialise.GetComponent<MeshRenderer>().material;
        float timer = 0.0f;
        while (timer < time)
        {
            mat.SetFloat("_Strength", timer / time);
            timer += Time.deltaTime;
            mat.SetTextureOffset("_MainTex", new Vector2(timer * -0.25f, timer * 0.15f));
            yield return null;
        }
        Destroy(FXMaterialise);
    }
}
