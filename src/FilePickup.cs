/*
 * Runs a collectible file marker whose collected flag lives in PlayerData under index. It is
 * Available, Collected (faded, already owned) or Hidden. A player touch shrinks it away and
 * records it, and a ChallengeManager restart puts it back through Reset. With a non-zero
 * hideDelay, Update compares lap time to hideDelay, blinks slowly and then fast as the deadline
 * nears, and hides the marker when time runs out. Blinking runs in coroutines that SetBlinkState
 * swaps, and every state change turns blinking off first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

public class FilePickup : MonoBehaviour
{
    /// <summary>
    /// A value of -1 leaves the pickup unlinked, so PlayerData is neither read nor written.
    /// </summary>
    public int index = -1;

    State state;
    public float hideDelay;
    bool checkHideDelay;

    [Header("FX")]
    public GameObject collectFX;
    public GameObject hideFX;

    [Header("Sound")]
    [SoundGroup]
    public string collectSound;
    [SoundGroup]
    public string recollectSound;
    
    MeshRenderer meshr;
    Vector3 originalScale;

    BlinkState blinkState;

    float blinkSlowTime = 4;
    int blinkSlowFrames = 26;
    int blinkSlowInvisibleFrames = 4;

    float blinkFastTime = 2;
    int blinkFastFrames = 11;
    int blinkFastInvisibleFrames = 4;

    void OnEnable()
    {
        if (LevelManager.instance)
            LevelManager.instance.Event_LevelManager_LoadComplete += SubscribeEvents;
    }
    void SubscribeEvents()
    {
        LevelManager.instance.Event_LevelManager_LoadComplete -= SubscribeEvents;

        if (ChallengeManager.instance)
            ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted += Reset;
    }
    void Awake()
    {
        meshr = this.GetComponent<MeshRenderer>();
        originalScale = this.transform.localScale;

        // A hideDelay of 0 switches the timed hide off.
        checkHideDelay = hideDelay != 0;

        Reset();
    }
    void OnDisable()
    {
        if (ChallengeManager.instance)
            ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted -= Reset;
    }
    void Update()
    {
        if (checkHideDelay && state != State.Hidden && ChallengeManager.instance != null)
        {
            // With hideDelay 10, lap time 5 leaves 5, which is inside 2 to 6, so it blinks slowly.
            // Lap time 9 leaves 1, so it blinks fast. Lap time 10 or later hides it.
            float remainingTime = hideDelay - ChallengeManager.instance.GetCurrentLapTime();

            if (remainingTime > blinkFastTime && remainingTime < blinkFastTime + blinkSlowTime)
                SetBlinkState(BlinkState.Slow);
            else if (remainingTime > 0 && remainingTime < blinkFastTime)
                SetBlinkState(BlinkState.Fast);
            else if (remainingTime <= 0)
                Hide();
        }
    }

    void SetState(State s)
    {
        // Returning early leaves blinking and running tweens untouched when the state does not
        // change.
        if (s == state) return;

        SetBlinkState(BlinkState.None);

        switch (s)
        {
            case State.Available:
                meshr.enabled = true;

                // Cancelling clears any shrink tween from Collect or Hide before the scale is
                // restored.
                LeanTween.cancel(gameObject);
                transform.localScale = originalScale;
                meshr.material.SetColor("_Color", Color.white);
                break;

            case State.Collected:
                meshr.enabled = true;

                LeanTween.cancel(gameObject);
                transform.localScale = originalScale;
                meshr.material.SetColor("_Color", new Color(1, 1, 1, 0.4f));
                break;

            // Hidden changes nothing here, because Collect and Hide run the shrink tween
            // themselves.
            case State.Hidden:
                break;

        }

        state = s;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (state != State.Hidden && other.tag == "Player")
            Collect();
    }

    void Collect()
    {
        // This is read before SetState changes state, so only a pickup that is still Available
        // plays collectSound; a Collected one plays recollectSound.
        bool firstCollect = state == State.Available;

        SetState(State.Hidden);

        CreateFX(collectFX);

        transform.localScale = originalScale * 1.5f;
        LeanTween.scale(gameObject, new Vector2(0, 0), 0.15f).setEase(LeanTweenType.easeInBack);

        MasterAudio.PlaySoundAndForget(firstCollect ? collectSound : recollectSound);

        // This is checked before SetFileCollected records this file, so the cutscene follows only
        // while PlayerData reports that no file has been collected yet.
        if (PlayerData.instance != null && !PlayerData.instance.GetAnyFileCollected())
            StartCoroutine(CollectedCutscene());

        if (index > -1 && PlayerData.instance != null)
            PlayerData.instance.SetFileCollected(index);
    }

    IEnumerator CollectedCutscene()
    {
        yield return new WaitForSeconds(0.75f);
        // Needs a CutsceneTrigger on the same object.
        GetComponent<CutsceneTrigger>().Trigger();
    }

    void Hide()
    {
        SetState(State.Hidden);

        CreateFX(hideFX);

        LeanTween.scale(gameObject, new Vector2(0, 0), 0.45f).setEase(LeanTweenType.easeOutCubic);
    }


    /// <summary>
    /// Restores Collected if PlayerData has this index marked, otherwise Available.
    /// </summary>
    void Reset()
    {
        SetBlinkState(BlinkState.None);

        bool collected = false;

        if (index > -1 && PlayerData.instance != null)
            collected = PlayerData.instance.GetFileCollected(index);

        SetState(collected ? State.Collected : State.Available);
    }


    enum State
    {
        Available,
        Collected,
        Hidden
    }

    #region blinking

    enum BlinkState
    {
        None,
        Slow,
        Fast
    }

    void SetBlinkState(BlinkState value)
    {
        if (value != blinkState)
        {
            Debug.Log("setting blink state to : " + value);

            StopAnimatedBlinks();

            switch (value)
            {
                case BlinkState.None:
                    break;
                case BlinkState.Slow:
                    StartCoroutine(AnimateSlowBlink());
                    break;
                case BlinkState.Fast:
                    StartCoroutine(AnimateFastBlink());
                    break;
            }

            blinkState = value;
        }
    }

    /// <summary>
    /// StopAllCoroutines halts every coroutine on this component. The renderer is then forced on,
    /// so a blink stopped mid-cycle does not leave the marker invisible.
    /// </summary>
    void StopAnimatedBlinks()
    {
        StopAllCoroutines();
        meshr.enabled = true;
    }

    /// <summary>
    /// Blinks are counted in frames, not seconds. The slow blink's 4 hidden and 26 shown frames
    /// make a 30-frame cycle, half a second at 60 fps; the fast blink's 4 and 11 make 15.
    /// </summary>
    IEnumerator AnimateSlowBlink()
    {
        while (true)
        {
            meshr.enabled = false;
            for (int i = 0; i < blinkSlowInvisibleFrames; i++) yield return null;
            meshr.enabled = true;
            for (int i = 0; i < blinkSlowFrames; i++) yield return null;
        }
    }
    IEnumerator AnimateFastBlink()
    {
        while (true)
        {
            meshr.enabled = false;
            for (int i = 0; i < blinkFastInvisibleFrames; i++) yield return null;
            meshr.enabled = true;
            for (int i = 0; i < blinkFastFrames; i++) yield return null;
        }
    }

    #endregion

    /// <summary>
    /// The effect is placed at this position and parented to this object's parent, so the pickup's
    /// scale tween does not affect it.
    /// </summary>
    void CreateFX(GameObject fx)
    {
        GameObject o = Instantiate(fx, transform.position, Quaternion.identity);
        o.transform.parent = this.transform.parent;
    }
}
