/*
 * Plays a racer's looping engine and thrust sounds, and its one-shot event sounds, through
 * MasterAudio. Enabling subscribes to UI, racer and challenge events and starts both loops at zero
 * volume. Disabling unsubscribes, stops the loops and stops every variation in the push-zone
 * group. Each LateUpdate reads the speed and smooths the thrust visual, then sets pitch and volume
 * from curves: every frame for a normal racer, and one frame in dummyUpdateFrequency for a racer
 * with DummyInput. Changes in acceleration start LeanTween fades on engineVol. Pause events make
 * pitch ignore Time.timeScale until timeScale is back to 1.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;

public class RacerSFX : MonoBehaviour {

    public Racer racer;
    private Rigidbody2D rbody;
    private float speed;

    private bool wasAccelerating;
    /// <summary>
    /// True only while a ChallengeManager exists, its state is Active, ObjectiveUI or Outro, and
    /// the racer is accelerating. Any other state reads as not accelerating, so the engine fades
    /// down.
    /// </summary>
    private bool racerAccelerating {
        get {
            if(ChallengeManager.instance) {
                if(ChallengeManager.instance.challengeState == ChallengeManager.ChallengeState.Active || ChallengeManager.instance.challengeState == ChallengeManager.ChallengeState.ObjectiveUI || ChallengeManager.instance.challengeState == ChallengeManager.ChallengeState.Outro) {
                    if(racer.isAccelerating) return true;
                }
            }
            return false;
        }
    }
    /// <summary>
    /// The racer's thrustVisual moved a quarter of the way toward its current value each
    /// LateUpdate. It drives engine pitch, engine fade volume and thrust pitch.
    /// </summary>
    private float thrustVisualSmoothed;

    [Header("Engine Sound")]
    [SoundGroup]
    public string engineSound;
    private SoundGroupVariation engineVar;
    private AudioSource engineSource;
    /// <summary>
    /// Id of the running engine volume fade. It holds -1 until the first fade starts, and it is
    /// cancelled before each new fade.
    /// </summary>
    private int engineVolTween = -1;
    public AnimationCurve enginePitchVsSpeed;
    public float engineThrustVisualScalar;
    public float engineFadeUpTime;
    public float engineFadeDownTime;
    /// <summary>
    /// Engine loudness from 0 to 1, written only by the fade tweens. It is multiplied by
    /// engineFadeVol before it reaches the variation.
    /// </summary>
    private float engineVol;
    /// <summary>
    /// Second volume factor. It eases toward a target between 0.3 and 1 that follows
    /// thrustVisualSmoothed.
    /// </summary>
    private float engineFadeVol = 1.0f;
    /// <summary>
    /// Extra pitch that a tween drops from 0.15 to 0 over 0.3 s at each start of acceleration,
    /// which gives a short pitch kick.
    /// </summary>
    private float engineFudge;
    private int engineFudgeTween = -1;
    private float pushZoneVol;

    [Header("Thrust Sound")]
    [SoundGroup]
    public string thrustSound;
    private SoundGroupVariation thrustVar;
    private AudioSource thrustSource;
    public AnimationCurve thrustVolVsThrustVisual;
    public AnimationCurve thrustPitchVsThrustVisual;
    private float thrustVolLerp;

    [Header("Other Sounds")]
    [SoundGroup]
    public string death;
    [SoundGroup]
    public string collision;
    [SoundGroup]
    public string reset;
    [SoundGroup]
    public string intoNoThrustZone;
    [SoundGroup]
    public string pushZone;
    private SoundGroupVariation pushZoneVar;
    private int pushZoneTween = -1;
    public float pushZoneFadeUpTime = 0.3f;
    public float pushZoneFadeDownTime = 0.6f;
    [SoundGroup]
    public string intoBoostZone;

    [Header("Trackline sounds")]
    [SoundGroup]
    public string tracklineFinish;
    [SoundGroup]
    public string tracklineFail;
    [SoundGroup]
    public string tracklineExtension;
    [SoundGroup]
    public string tracklineLap;

    /// <summary>
    /// Makes the first PlayerRestarted silent. Later restarts play the reset sound.
    /// </summary>
    private bool ignoreFirstReset = true;
    /// <summary>
    /// While true, pitch uses a factor of 1 instead of Time.timeScale. Set on pause or results
    /// shown, cleared once timeScale is back to 1.
    /// </summary>
    private bool ignoreTimeScale = false;

#region Initialisation
    void Awake() {
        rbody = racer.GetComponent<Rigidbody2D>();
        // A racer with DummyInput updates its sounds only on some frames.
        isDummy = racer.GetComponent<DummyInput>() != null;
        // The integer Random.Range excludes the upper bound, so the offset is in
        // 0..dummyUpdateFrequency-1. This spreads the dummies' updates across different frames.
        dummyUpdateFrame = Random.Range(0, dummyUpdateFrequency);
    }

    private void OnEnable() {
        SubscribeEvents();
        StartEngineSounds();

    }

    private void OnDisable() {
        UnsubscribeEvents();
        StopEngineSounds();
        // Stops the whole push-zone group, which also ends copies that are still fading out.
        KillPushZoneSounds();
    }

    private void SubscribeEvents() {
        ObjectiveUIController.Event_ObjectiveUI_Paused += OnPaused;
        ObjectiveUIController.Event_ObjectiveUI_UnPaused += OnUnpaused;
        ObjectiveUIController.Event_ObjectiveUI_ResultsShown += OnPaused;   // better timing for pressing the next button
        ObjectiveUIController.Event_ObjectiveUI_ResulstHidden += OnUnpaused;

        racer.Event_Racer_Death += OnDeath;
        racer.Event_Racer_Collision += OnCollision;
        racer.Event_Racer_IntoNoThrustZone += OnIntoNoThrustZone;
        racer.Event_Racer_IntoPushZone += OnIntoPushZone;
        racer.Event_Racer_ExitPushZone += OnExitPushZone;
        racer.Event_Racer_IntoBoostZone += OnIntoBoostZone;
        // Challenge events are wired only if a ChallengeManager exists at enable time.
        if(ChallengeManager.instance) {
            ChallengeManager.instance.Event_ChallengeManager_ChallengePassed += OnPassed;
            ChallengeManager.instance.Event_ChallengeManager_PlayerTimeExtended += OnTimeExtended;
            ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted += OnReset;
            ChallengeManager.instance.Event_ChallengeManager_PlayerFailed += OnFailed;
            ChallengeManager.instance.Event_ChallengeManager_PlayerNewLap += OnNewLap;
        }
    }
    private void OnPassed() {
        MasterAudio.PlaySoundAndForget(tracklineFinish);
    }
    private void OnTimeExtended() {
        MasterAudio.PlaySoundAndForget(tracklineExtension);
    }
    private void OnFailed() {
        MasterAudio.PlaySoundAndForget(tracklineFail);
    }
    private void OnNewLap() {
        MasterAudio.PlaySoundAndForget(tracklineLap);
    }

    private void UnsubscribeEvents() {
        ObjectiveUIController.Event_ObjectiveUI_Paused -= OnPaused;
        ObjectiveUIController.Event_ObjectiveUI_UnPaused -= OnUnpaused;
        ObjectiveUIController.Event_ObjectiveUI_ResultsShown -= OnPaused;   // better timing for pressing the next button
        ObjectiveUIController.Event_ObjectiveUI_ResulstHidden -= OnUnpaused;

        racer.Event_Racer_Death -= OnDeath;
        racer.Event_Racer_Collision -= OnCollision;
        racer.Event_Racer_IntoNoThrustZone -= OnIntoNoThrustZone;
        racer.Event_Racer_IntoPushZone -= OnIntoPushZone;
        racer.Event_Racer_ExitPushZone -= OnExitPushZone;
        racer.Event_Racer_IntoBoostZone -= OnIntoBoostZone;
        if(ChallengeManager.instance) {
            ChallengeManager.instance.Event_ChallengeManager_ChallengePassed -= OnPassed;
            ChallengeManager.instance.Event_ChallengeManager_PlayerTimeExtended -= OnTimeExtended;
            ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted -= OnReset;
            ChallengeManager.instance.Event_ChallengeManager_PlayerFailed -= OnFailed;
            ChallengeManager.instance.Event_ChallengeManager_PlayerNewLap -= OnNewLap;
        }
    }
#endregion

#region Generic Event Outcomes
    private void OnDeath() {
        // The death sound follows the racer, while the collision sound below stays where it was
        // played.
        MasterAudio.PlaySound3DFollowTransformAndForget(death, racer.transform);
    }
    bool racerReset;
    /// <summary>
    /// racerReset makes the next UpdateEngine restart the fades even if acceleration has not
    /// changed.
    /// </summary>
    private void OnReset() {
        racerReset = true;
        if(!ignoreFirstReset) {
            MasterAudio.PlaySoundAndForget(reset);
        } else ignoreFirstReset = false;
    }
    private void OnCollision() {
        MasterAudio.PlaySound3DAtTransformAndForget(collision, racer.transform);
    }
    private void OnIntoNoThrustZone() {
        MasterAudio.PlaySound3DFollowTransformAndForget(intoNoThrustZone, racer.transform);
    }
    private void OnIntoPushZone() {
        IntoPushZone();
    }
    private void OnExitPushZone() {
        ExitPushZone();
    }
    private void OnIntoBoostZone() {
        MasterAudio.PlaySoundAndForget(intoBoostZone);
    }
    private void OnPaused() {
        ignoreTimeScale = true;
    }
    private void OnUnpaused() {
        StartCoroutine(WaitForTimeScaleReset());
    }
    /// <summary>
    /// Polls every rendered frame until timeScale is exactly 1, then lets pitch follow timeScale
    /// again.
    /// </summary>
    private IEnumerator WaitForTimeScaleReset() {
        while(Time.timeScale != 1f) {
            yield return null;
        }
        ignoreTimeScale = false;
    }
#endregion

#region Sounds

    // Continuous Sounds
    bool isDummy;
    int dummyUpdateFrame;
    public int dummyUpdateFrequency = 4;

    void LateUpdate() {
        speed = rbody.velocity.magnitude;
        // With a factor of 0.25 per frame, a jump from 0 to 1 gives 0.25, then 0.4375, then about
        // 0.58.
        thrustVisualSmoothed = Mathf.Lerp(thrustVisualSmoothed, racer.thrustVisual, 0.25f);

        // A dummy with frequency 4 and offset 2 updates on frames 2, 6, 10 and so on. A racer that
        // is not a dummy updates every frame.
        if(!isDummy || isDummy && Time.frameCount % dummyUpdateFrequency == dummyUpdateFrame) {
            UpdateEngine();
            UpdateThrust();

            // Stored only on frames that update, so a dummy whose change falls on a skipped frame
            // still sees the edge on its next update.
            wasAccelerating = racerAccelerating;
        }
    }

    private void UpdateEngine() {
        if(engineVar == null) return;

        // Reacts only when acceleration changes or the racer resets. Both tweens are cancelled so
        // that old fades stop writing engineVol.
        if(racerAccelerating != wasAccelerating || racerReset) {
            racerReset = false;
            LeanTween.cancel(engineVolTween);
            LeanTween.cancel(engineFudgeTween);
            if(racerAccelerating) {
                // Starts from the current engineVol, so turning around halfway through a fade goes
                // on smoothly. It ignores timeScale, so the fade still runs while the game is
                // slowed or paused.
                engineVolTween = LeanTween.value(gameObject, engineVol, 1.0f, engineFadeUpTime)
                    .setIgnoreTimeScale(true)
                    .setEase(LeanTweenType.easeInOutSine)
                    .setOnUpdate((float v) => {
                        engineVol = v;
                    })
                    .id;
                engineFudgeTween = LeanTween.value(gameObject, 0.15f, 0.00f, 0.30f)
                    .setIgnoreTimeScale(true)
                    .setEase(LeanTweenType.easeOutCubic)
                    .setOnUpdate((float v) => {
                        engineFudge = v;
                    })
                    .id;
            } else {
                engineVolTween = LeanTween.value(gameObject, engineVol, 0f, engineFadeDownTime)
                    .setIgnoreTimeScale(true)
                    .setEase(LeanTweenType.easeInOutSine)
                    .setOnUpdate((float v) => {
                        engineVol = v;
                    })
                    .id;
            }
        }

        // Example: the curve gives 1.0 at this speed, 0.5 thrust × scalar 0.4 adds 0.2, and the
        // fudge adds 0.15, for 1.35. At timeScale 0.5 this becomes 0.675, unless ignoreTimeScale
        // is set.
        engineSource.pitch = (enginePitchVsSpeed.Evaluate(speed)
            + thrustVisualSmoothed * engineThrustVisualScalar
            + engineFudge)
            * (ignoreTimeScale ? 1f : Time.timeScale);

        float engineFadeVolTarget = Mathf.Clamp01(thrustVisualSmoothed * 0.7f + 0.3f);  // = 0.3 at idle
        float lerpSpeed = (engineFadeVolTarget > engineFadeVol) ? 0.20f : 0.01f;        // fade volume down very slowly
        engineFadeVol = Mathf.Lerp(engineFadeVol, engineFadeVolTarget, lerpSpeed);

        // At idle with the engine fully up, this is 1 × 0.3 = 0.3.
        engineVar.AdjustVolume(engineVol * engineFadeVol);
    }

    private void UpdateThrust() {
        if(thrustVar == null) return;

        // Volume follows racer.wallThrustOnlyVisual, while pitch below follows
        // thrustVisualSmoothed.
        float thrustVolTarget = thrustVolVsThrustVisual.Evaluate(racer.wallThrustOnlyVisual);
        // Volume is always scaled by timeScale, unlike pitch, so timeScale 0 mutes the thrust.
        thrustVolTarget *= Time.timeScale;
        float lerpSpeed = (thrustVolTarget > thrustVolLerp) ? 0.20f : 0.14f;    // fade volume up faster than it returns to zero
        thrustVolLerp = Mathf.Lerp(thrustVolLerp, thrustVolTarget, lerpSpeed);

        thrustVar.AdjustVolume(thrustVolLerp);
        // Here the timeScale factor scales the curve's input, not the pitch it returns.
        thrustSource.pitch = thrustPitchVsThrustVisual.Evaluate(thrustVisualSmoothed * (ignoreTimeScale ? 1f : Time.timeScale));
    }

    /// <summary>
    /// If a group does not play, its variation stays null, and UpdateEngine or UpdateThrust return
    /// at once.
    /// </summary>
    private void StartEngineSounds() {
        var result = MasterAudio.PlaySound3DFollowTransform(engineSound, racer.transform);
        if(result.SoundPlayed) {
            engineVar = result.ActingVariation;
            engineSource = engineVar.VarAudio;
            engineVar.AdjustVolume(0f);
        }
        result = MasterAudio.PlaySound3DFollowTransform(thrustSound, racer.transform);
        if(result.SoundPlayed) {
            thrustVar = result.ActingVariation;
            thrustSource = thrustVar.VarAudio;
            thrustVar.AdjustVolume(0f);
        }
    }

    /// <summary>
    /// Clearing the references makes the update methods skip their work until the next enable.
    /// </summary>
    private void StopEngineSounds() {
        if(engineSource != null) {
            engineVar.Stop(false, false);
            engineVar = null;
            engineSource = null;
        }

        if(thrustSource != null) {
            thrustVar.Stop(false, false);
            thrustVar = null;
            thrustSource = null;
        }
    }

    private void IntoPushZone() {

        // Each entry starts a new push sound; an earlier one still held fades out first.
        ExitPushZone();
        pushZoneVol = 0f;
        // A group that fails to play leaves pushZoneVar null, and no fade is started.
        var result = MasterAudio.PlaySound(pushZone, pushZoneVol);
        if(!result.SoundPlayed) return;
        pushZoneVar = result.ActingVariation;

        // Fades the new variation from 0 to 1. Unlike the engine tweens, it does not call
        // setIgnoreTimeScale.
        pushZoneTween = LeanTween.value(gameObject, pushZoneVol, 1f, pushZoneFadeUpTime)
            .setEase(LeanTweenType.easeInOutSine)
            .setOnUpdate((float v) => {
                pushZoneVol = v;
                pushZoneVar.AdjustVolume(pushZoneVol);
            })
            .id;
    }

    /// <summary>
    /// Does nothing if no push sound is held. The held variation is copied into a local, so a later
    /// IntoPushZone that replaces pushZoneVar does not change this fade. The fade starts from the
    /// current pushZoneVol and stops the variation when it completes.
    /// </summary>
    private void ExitPushZone() {
        if(pushZoneVar == null) return;
        LeanTween.cancel(pushZoneTween);
        var fadingVariation = pushZoneVar;
        // This tween's id is not kept, so the next entry's ExitPushZone does not cancel it, and
        // old and new push sounds can overlap while one fades out.
        LeanTween.value(gameObject, pushZoneVol, 0f, pushZoneFadeDownTime)
            .setEase(LeanTweenType.easeInOutSine)
            .setOnUpdate((float v) => {
                fadingVariation.AdjustVolume(v);
            })
            .setOnComplete(() => {
                fadingVariation.Stop(false, false);
            });

        pushZoneVar = null;
    }

    private void KillPushZoneSounds() {
        var group = MasterAudio.GrabGroup(pushZone);
        // Stops every SoundGroupVariation under the group's transform, not only pushZoneVar.
        foreach(Transform child in group.transform.GetChildren()) {
            var variation = child.GetComponent<SoundGroupVariation>();
            if(variation != null) variation.Stop(false, false);
        }
        pushZoneVar = null;
    }
#endregion



}
