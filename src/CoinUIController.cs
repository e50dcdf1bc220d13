/*
 * Shows the player's coin total and animates each change to it. When StoryManager raises a new
 * total, any running slide or count is cancelled and HandleNewCoinTotal takes over. It opens a
 * spacer by tweening its LayoutElement height, then counts the text from the last shown value to
 * the new one while emitting particle bursts and coin sounds. Afterwards it slides the spacer
 * shut, unless the galaxy UI is showing. The private transition state drives the canvas alpha, and
 * TransTo reads it to decide what to skip. The galaxy UI controller is looked up lazily through
 * the navigation controller's cached views.
 */
using System;
using System.Collections;
using System.Linq;
using CUL;
using CUL.EntityInfo;
using CUL.UI;
using CUL.UI.CanvasFitter;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class CoinUIController : UIViewController
{
    [Header("Transition in and out")]
    public CanvasGroup mainCanvas;
    public LayoutElement spacerLE;
    public Vector2 spacerSizeInGame;
    public Vector2 spacerSizeGalaxyUI;
    /// <summary>
    /// quickCountCurve replaces easeOutCubic as the count's ease when the count duration is clamped
    /// to countTimerMAX. _transitionState backs the transitionState property and starts at None,
    /// its default.
    /// </summary>
    public AnimationCurve quickCountCurve;    private TransitionState _transitionState;

    /// <summary>
    /// The numeric order matters: TransTo tests "&lt; Transitioning", which is true for None and
    /// Out.
    /// </summary>
    private enum TransitionState
    {
        None = 0,
        Out,
        Transitioning,
        In
    }

    /// <summary>
    /// Every assignment goes through UpdateTransitionState, so the canvas alpha always matches the
    /// current state.
    /// </summary>
    private TransitionState transitionState
    {
        get { return _transitionState; }
        set { _transitionState = value; UpdateTransitionState(); }
    }

    /// <summary>
    /// Only Out hides the canvas. None, Transitioning and In all show it at full alpha, so it stays
    /// visible while the spacer slides either way.
    /// </summary>
    private void UpdateTransitionState()
    {
        if (_transitionState == TransitionState.Out)
        {
            mainCanvas.alpha = 0.0f;
        }
        else
        {
            mainCanvas.alpha = 1.0f;
        }
    }

    [Header("Coin stuff")]
    public TextMeshProUGUI coinText;
    private int coinCount = 0;
    private Shadow coinTextShadow;

    [Header("Particle Systems")]
    public ParticleSystem shockwave;
    public ParticleSystem glints;
    public AnimationCurve particleSpawnCurve;

    [Header("Sound")]
    [SoundGroup] public string coin;

    private GalaxyUIController _galaxyUI;

    /// <summary>
    /// Caches the controller once it is found. While it is not found, each access searches the
    /// cached views again.
    /// </summary>
    private GalaxyUIController galaxyUI
    {
        get
        {
            if (_galaxyUI == null)
            {
                _galaxyUI = GetGalaxyUI();
            }

            return _galaxyUI;
        }
    }
        
    private bool galaxyUIActive {
        get
        {
            return galaxyUI != null && galaxyUI.IsActive;
        }
    }

    /// <summary>
    /// coinCount starts from the story's saved coins when a StoryManager instance exists, otherwise
    /// it stays 0. The Shadow is fetched here for the over-threshold styling in SetCoinCount.
    /// </summary>
    public void Awake()
    {
        if (StoryManager.instance)
        {
            coinCount = StoryManager.instance.GetStoryInfo().coins;
        }

        coinTextShadow = coinText.GetComponent<Shadow>();
    }

    private void Start()
    {
        // Because c equals the current coinCount, this draws the start value in red only if it is
        // negative.
        SetCoinCount(coinCount, true);
    }

    /// <summary>
    /// Each enable collapses and hides the spacer before matching the galaxy UI, so a slide
    /// interrupted by disabling never leaves it half open.
    /// </summary>
    private void OnEnable()
    {
        SubscribeEvents();
        TransitionReset();
        MatchGalaxyUI();
    }

    private void OnDisable()
    {
        UnsubscribeEvents();
    }

    private void SubscribeEvents()
    {
        StoryManager.Event_StoryManager_NewCoinTotal += OnNewCoinTotal;
    }

    private void UnsubscribeEvents()
    {
        StoryManager.Event_StoryManager_NewCoinTotal -= OnNewCoinTotal;
    }

    private void OnNewCoinTotal(int newTotal)
    {
        // A new total cancels any count or slide still running, tweens included; the new counter
        // starts from whatever coinCount was last reached.
        StopAllCoroutines();
        LeanTween.cancel(gameObject);
        StartCoroutine(HandleNewCoinTotal(newTotal));
    }

    /// <summary>
    /// With no galaxy UI found, this only reorders the view. If the galaxy UI is active and the
    /// count is nonzero, the spacer slides in. If it is active with zero coins, it stays hidden. If
    /// it is present but inactive, the spacer slides out.
    /// </summary>
    private void MatchGalaxyUI()
    {
        MoveCoinUIToDrawOnTop();
            
        if (galaxyUI)
        {
            if (galaxyUIActive)
            {
                if (coinCount != 0)
                {
                    StopAllCoroutines();
                    StartCoroutine(TransTo(TransitionState.In));
                }
            }
            else
            {
                StopAllCoroutines();
                StartCoroutine(TransTo(TransitionState.Out));
            }
        }
    }

    private void TransitionReset()
    {
        // The state is set to Out after the height is zeroed, which drops the alpha to 0.
        StopAllCoroutines();
        SetSpacerHeight(0.0f);
        transitionState = TransitionState.Out;
    }

    /// <summary>
    /// When the galaxy UI is active, the counter stays open after counting instead of sliding back
    /// out.
    /// </summary>
    private IEnumerator HandleNewCoinTotal(int newTotal)
    {
        MoveCoinUIToDrawOnTop();

        yield return StartCoroutine(TransTo(TransitionState.In));

        yield return StartCoroutine(UpdateCounter(newTotal));

        if (!galaxyUIActive)
        {
            yield return StartCoroutine(TransTo(TransitionState.Out));
        }
    }

    /// <summary>
    /// Returns at once if already at target. The tween starts from the current minHeight, so an
    /// interrupted slide resumes from where it stopped. If the coroutine is stopped midway, the
    /// state stays Transitioning, so a later TransTo to either end still runs. The spacer width is
    /// set only when starting from None or Out.
    /// </summary>
    private IEnumerator TransTo(TransitionState target)
    {
        if (transitionState == target)
        {
            yield break;
        }

        yield return null;
            
        MoveCoinUIToDrawOnTop();

        if (transitionState < TransitionState.Transitioning)
        {
            spacerLE.minWidth = !galaxyUIActive ? spacerSizeInGame.x : spacerSizeGalaxyUI.x;
        }
            
        transitionState = TransitionState.Transitioning;

        LTDescr lt;
        if (target == TransitionState.In)
        {
            lt = LeanTween.value(gameObject, spacerLE.minHeight, !galaxyUIActive ? spacerSizeInGame.y : spacerSizeGalaxyUI.y, transitionIn).setEase(LeanTweenType.easeOutExpo);
        }
        else if (target == TransitionState.Out)
        {
            lt = LeanTween.value(gameObject, spacerLE.minHeight, 0.0f, transitionOut).setEase(LeanTweenType.easeInExpo);

        }
        else
        {
            // Only In and Out are valid targets; None or Transitioning logs an error and leaves
            // the state at Transitioning.
            Debug.LogError("huh?");
            yield break;
        }
            
        lt.setOnUpdate(v =>
        {
            SetSpacerHeight(v);
        }).setIgnoreTimeScale(true);
            
        // The state becomes target only after the tween id is passed to WaitForLeanTween and that
        // wait ends.
        yield return StartCoroutine(lt.id.WaitForLeanTween());

        transitionState = target;
    }

    /// <summary>
    /// Duration is countTimer plus countTimerFudge for every 100 coins gained beyond the first 100.
    /// It is tripled when the target is negative, then capped at countTimerMAX. Example with
    /// defaults: a gain of 1000 gives 1 + 9 × 0.2 = 2.8 s, and a gain of 2100 gives 1 + 20 × 0.2 =
    /// 5.0 s, which hits the cap.
    /// </summary>
    private IEnumerator UpdateCounter(int targetTotal)
    {
        yield return new WaitForSecondsRealtime(delayBefore);
            
        int start = coinCount;
        int delta = targetTotal - coinCount;

        float totalTime = countTimer;
        if (delta > 100)
        {
            totalTime += ((delta - 100) / 100.0f) * countTimerFudge;
        }

        if (targetTotal < 0)
        {
            totalTime *= 3.0f;
        }

        totalTime = Mathf.Min(totalTime, countTimerMAX);

        LTDescr lt = LeanTween.value(this.gameObject, start, targetTotal, totalTime)
            .setOnUpdate(v =>
            {
                SetCoinCount(Mathf.RoundToInt(v));
            })
            .setEase(LeanTweenType.easeOutCubic)
            .setIgnoreTimeScale(true);

        // Exact float equality works here, because Mathf.Min returns countTimerMAX itself when it
        // clamps.
        if (totalTime == countTimerMAX)
        {
            lt.setEase(quickCountCurve);
        }
            
        // Particles
        if (delta > 0)
        {
            // Bursts are spawned only for gains, about one per 6.24 coins, capped at 50. For
            // example, a gain of 62.4 gives about 10 bursts, and any gain of 312 or more gives 50.
            float waveCount = delta / 6.24f;
            waveCount = Mathf.Min(waveCount, 50.0f);

            LeanTween.value(this.gameObject, 0.0f, waveCount, totalTime)
                .setOnUpdate(v =>
                {
                    ParticleUpdate(v);
                })
                .setEase(particleSpawnCurve)
                .setIgnoreTimeScale(true)
                .setOnComplete(v => { ParticleUpdate(0); });
        }

        // Only the count tween is awaited. The particle tween has the same duration and runs
        // alongside it.
        yield return StartCoroutine(lt.id.WaitForLeanTween());

        yield return new WaitForSecondsRealtime(delayAfter);
    }

    private void SetSpacerHeight(float s)
    {
        spacerLE.minHeight = s;
    }
        
    private void SetSpacerWidth(float s)
    {
        spacerLE.minWidth = s;
    }

    /// <summary>
    /// showAsLoss compares against the previous value before overwriting it, so the text is red
    /// while counting down or while the old value is negative. At or above coinBreakThreshold, the
    /// count shows as hex (255 would read "0xFF"). The lower branch sets only the text, so the
    /// colour and shadow set in the hex branch remain as set.
    /// </summary>
    private void SetCoinCount(int c, bool immediate = false)
    {
        bool showAsLoss = coinCount < 0 || c < coinCount;

        coinCount = c;

        if (coinCount < coinBreakThreshold)
        {
            if (!showAsLoss)
            {
                coinText.text = coinCount.ToString();
            }
            else
            {
                coinText.text = "<color=#ff6666>" + coinCount + "</color>";
            }
        }
        else
        {
            coinText.text = "0x" + coinCount.ToString("X");
            coinText.color = Color.red;
            coinTextShadow.effectColor = Color.magenta.OverrideAlpha(0.5f);
        }
    }

    // v(t) is a positive, monotonically increasing function of t
    // calls to SpawnParticleBurst can correlate to rounded integer values of v(t) 
    private void ParticleUpdate(float v)
    {
        if (v < lastParticleVal)
        {
            lastParticleVal = v;
        }

        if (v - lastParticleVal >= particleThreshold)
        {
            SpawnParticleBurst();
            lastParticleVal = v;
        }
    }

    /// <summary>
    /// Shared across counts; it is reset through the onComplete call to ParticleUpdate(0).
    /// </summary>
    private float lastParticleVal = 0f;
    private const float particleThreshold = 1f;

    private void SpawnParticleBurst()
    {
        shockwave.Emit(1);
        glints.Emit(4);

        if (coinCount < coinBreakThreshold)
        {
            MasterAudio.PlaySoundAndForget(coin);
        }
        else
        {
            // Above the threshold, each coin sound plays at a random low pitch between 0.05 and
            // 0.2.
            MasterAudio.PlaySoundAndForget(coin, 1.0f, pitch: Random.Range(0.05f, 0.2f));
        }
    }


    private void MoveCoinUIToDrawOnTop()
    {
        // Being the last sibling makes this view draw after, and so over, its siblings.
        transform.SetAsLastSibling();
    }

    private GalaxyUIController GetGalaxyUI()
    {
        UIView view;
        // A missing "GalaxyUI" key leaves view null, so null is returned.
        UINavigationController.Instance.CachedUIViews.TryGetValue("GalaxyUI", out view);

        if (view)
        {
            return view.GetComponent<GalaxyUIController>();
        }

        return null;
    }

    [Header("Transition timers")]
    public float transitionIn = 0.4f;
    public float transitionOut = 0.6f;
    public float delayBefore = 0.3f;
    public float delayAfter = 2.0f;

    [Header("Counting timers")]
    public float countTimer = 1.0f;
    public float countTimerFudge = 0.2f;
    public float countTimerMAX = 5.0f;
    /// <summary>
    /// Counts at or above this value switch to the hex display and the low-pitched coin sound.
    /// </summary>
    public int coinBreakThreshold = 100000;
}
