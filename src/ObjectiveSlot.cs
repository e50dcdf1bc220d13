/*
 * Drives one star objective row in the challenge UI: whether it is shown, whether its objective is
 * hidden, pending or passed, and whether it is the current target. The three state properties
 * refresh visuals as soon as they are set: state toggles the slot and its star container,
 * passState swaps the star sprite and rebuilds the label, and highlightState toggles the
 * highlight. RefreshState enables the slot from the challenge's pass times. RefreshPassState and
 * RefreshHighlightState compare this star's number with ChallengeManager's success state,
 * optionally animating the reveal and the award. TransitionSet maps a collapse/expand value t
 * between 0 and 1 onto sizes, alphas and colours. SetStar must supply the star container before
 * transitions run.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using DarkTonic.MasterAudio;

public class ObjectiveSlot : MonoBehaviour
{
    public enum State { UNUSED, Disabled, Enabled }
    public enum PassState { UNUSED, Obscured, NotYetPassed, Passed }
    public enum HighlightState { UNUSED, NotHighlighted, Highlighted }
    /// <summary>
    /// Star numbers 1 to 3 match the enum's integer values, which the pass and highlight logic
    /// compare against the current objective number.
    /// </summary>
    public enum Star { UNUSED, _1, _2, _3 }
    public Star star;
    /// <summary>
    /// True when no higher star tier exists for this challenge. It keeps a passed star fully
    /// visible in the collapsed layout and shortens the wait after an award.
    /// </summary>
    private bool finalStar = false;

    public State _state = State.Disabled;
    public PassState _passState = PassState.Obscured;
    public HighlightState _highlightState = HighlightState.NotHighlighted;
    public State state
    {
        get { return _state; }
        set
        {
            _state = value;
            ConfigureState();
        }
    }
    public PassState passState
    {
        get { return _passState; }
        set
        {
            _passState = value;
            RefreshStarIcon();
            RefreshObjectiveLabel();
        }
    }
    public HighlightState highlightState
    {
        get { return _highlightState; }
        set
        {
            _highlightState = value;
            RefreshHighlight();
        }
    }

    /// <summary>
    /// Disabling resets pass and highlight first, because the passState setter rebuilds the label.
    /// The text is cleared afterwards so the label stays empty.
    /// </summary>
    private void ConfigureState()
    {
        if (state == State.Disabled)
        {
            passState = PassState.NotYetPassed;
            highlightState = HighlightState.NotHighlighted;
            if (starCont)
            {
                starCont.SetActive(false);
            }
            gameObject.SetActive(false);
            text.text = string.Empty;
        }
        else
        {
            if (starCont)
            {
                starCont.SetActive(true);
            }
            gameObject.SetActive(true);
        }
    }

    [Header("stars")]
    public Sprite starCollected;
    public Sprite starUncollected;
    
    [Header("FX")]
    public GameObject UIChallengeBurst;
    public GameObject UIChallengeShockwave;

    [Header("UI elements")]
    public TextMeshProUGUI text;
    public RectTransform textRect;
    public CanvasGroup textCG;
    public CanvasGroup backing;
    public GameObject highlight;
    public CanvasGroup highlightCG;
    public FeedbackPulse flash;
    public FeedbackPulse flashReveal;

    [Header("Star Icon UI elements - filled automatically")]
    public GameObject starCont;
    public LayoutElement starContLE;
    public Image starIcon;
    public LayoutElement objTextContLE;
    public Vector2 objTextContTo;
    public float textSizeTo;
    public Color starIconFaded;

    [Header("transition curves")]
    public AnimationCurve smooth;
    public AnimationCurve quickfade;
    public AnimationCurve superquickfade;

    [Header("transition stuff")]
    [Tooltip("multiplier for various elements to determine how small it'll collapse")]
    public float collapsedScale = 0.75f;
    /// <summary>
    /// starContFrom is the star container size at t = 0, and starContTo the size at t = 1.
    /// </summary>
    public Vector2 starContFrom = Vector2.zero;
    public Vector2 starContTo = Vector2.zero;

    // depthFudge is used to trick my shitty 2D UI into thinking this star
    // is way closer to the camera than the labels. I'm not worrying about
    // it because specifying depth explicitly will break transitions
    public float depthFudge = 35;

    [Header("Sound")]
    [SoundGroup]
    public string starAwarded;

    /// <summary>
    /// Last t passed to TransitionSet. isExpanded is true only for exactly 1, so any t below 1,
    /// even 0.99, is treated as collapsed for the pulse, sound volume and FX depth.
    /// </summary>
    float lastTrans = 0f;
    bool isExpanded
    {
        get { return lastTrans == 1f; }
    }

    // Use this for initialization
    void Awake()
    {
        // Reset here disables and deactivates the slot. The new-level handler still runs
        // afterwards, because it is registered on RenderRigManager's event rather than driven by
        // this object's updates.
        RenderRigManager.Event_RenderRigManager_NewLevel += OnNewLevel;
        Reset();
    }

    void OnDestroy()
    {
        RenderRigManager.Event_RenderRigManager_NewLevel -= OnNewLevel;
    }

    void OnNewLevel()
    {
        Reset();
        // RefreshState may reactivate the slot, so RefreshAll checks activity only after it.
        // Coroutines can only start while the object is active in the hierarchy.
        RefreshAll();
    }

    void Reset()
    {
        state = State.Disabled;
    }

    void RefreshAll()
    {
        RefreshState(true);
        
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(RefreshPassState(true));
            StartCoroutine(RefreshHighlightState(true));
        }
    }

    /// <summary>
    /// A star tier counts only if its pass time is nonzero; star 1 is always enabled. For example,
    /// if _PassTime2 is non-zero and _PassTime3 is 0, slots 1 and 2 are enabled, and star 2 is the
    /// final star.
    /// </summary>
    public void RefreshState(bool immediate = false)
    {
        if (ChallengeManager.instance == null)
        {
            return;
        }
        
        if (star == Star.UNUSED)
        {
            return;
        }

        var challenge = ChallengeManager.instance.challenge;
        switch (star)
        {
            case Star._1:
                state = State.Enabled;
                finalStar = challenge._PassTime2 == 0;
                break;
            case Star._2:
                state = challenge._PassTime2 != 0 ? State.Enabled : State.Disabled;
                finalStar = challenge._PassTime3 == 0;
                break;
            case Star._3:
                state = challenge._PassTime3 != 0 ? State.Enabled : State.Disabled;
                finalStar = true;
                break;
        }
    }

    public IEnumerator RefreshPassState(bool immediate = false)
    {
        if (state == State.Disabled)
        {
            yield break;
        }
        
        // Worked case: successState 1 gives currentObj 2. Star 1 is Passed. Star 2 is NotYetPassed
        // and will be highlighted. Star 3 is NotYetPassed if the saved record already has at least
        // 2 stars awarded, otherwise Obscured.
        int successState = (int) ChallengeManager.instance.successState; // zero to four
        int currentObj = successState + 1;  // 1 to 4
        int starVal = (int) star;
        PassState newVal = passState;               // the target evaluated value. Updated until non-immediate crossover

        // the object is greater than the highest star earned
        if (starVal > currentObj)
        {
            // if we've met the star criteria for the small star...
            if (PlayerData.instance.GetChallengeDataRecord(ChallengeManager.instance.challengeIndex).starsAwarded + 1 >= (int) star)
            {
                newVal = PassState.NotYetPassed;
            }
            else
            {
                newVal = PassState.Obscured;
            }
        }
        // is the next objective to target
        else if (starVal == currentObj)
        {
            newVal = PassState.NotYetPassed;
        }
        // has been conquered
        else
        {
            newVal = PassState.Passed;
        }

        // When not immediate, the transitions play in order and the comparisons rely on the enum
        // order Obscured < NotYetPassed < Passed. A hidden star can be revealed (0.75 s) and then
        // awarded in the same call.
        if (!immediate)
        {
            // coming in to reveal this star!
            if (passState == PassState.Obscured && newVal > passState)
            {
                passState = PassState.NotYetPassed;
                if (isExpanded)
                {
                    flashReveal.Pulse();
                }
                yield return new WaitForSecondsRealtime(0.75f);
            }

            // check if we have to grant a star
            if (passState == PassState.NotYetPassed && newVal > passState)
            {
                // Clears the highlight before passing, so the row no longer shows as the current
                // target once its star is granted.
                if (highlightState == HighlightState.Highlighted)
                {
                    highlightState = HighlightState.NotHighlighted;
                }

                passState = PassState.Passed;
                
                // When collapsed the award sound plays at 0.3 volume with no pulse; the burst FX
                // spawns either way.
                if (isExpanded)
                {
                    // play sound, bounce, and FX!
                    flash.Pulse();
                    MasterAudio.PlaySoundAndForget(starAwarded);
                }
                else
                {
                    MasterAudio.PlaySoundAndForget(starAwarded, 0.3f);
                }

                SpawnPassedFX();

                // The final star waits 0.5 s and any other star 0.8 s before the target state is
                // applied.
                yield return new WaitForSecondsRealtime(finalStar ? 0.5f : 0.8f);
            }
        }

        // set the target
        passState = newVal;
    }

    /// <summary>
    /// Highlights only the star equal to the current objective number. It is an IEnumerator so
    /// callers can start it like RefreshPassState, but it finishes without waiting.
    /// </summary>
    public IEnumerator RefreshHighlightState(bool immediate = false)
    {
        if (state == State.Disabled)
        {
            yield break;
        }

        int successState = (int) ChallengeManager.instance.successState;
        int currentObj = successState + 1;
        int starVal = (int) star;
        
        HighlightState newVal = highlightState;

        // the object is greater than the highest star earned
        if (starVal > currentObj)
        {
            newVal = HighlightState.NotHighlighted;
        }
        // is the next objective to target
        else if (starVal == currentObj)
        {
            newVal = HighlightState.Highlighted;
        }
        // has been conquered
        else
        {
            newVal = HighlightState.NotHighlighted;
        }

        highlightState = newVal;
    }

    /// <summary>
    /// Pulses the reveal flash, then gives the caller a 0.4 s pause to yield on when sequencing
    /// several slots.
    /// </summary>
    public IEnumerator Glint()
    {
        flashReveal.Pulse();
        yield return new WaitForSecondsRealtime(0.4f);
    }

    void RefreshObjectiveLabel()
    {
        if (passState != PassState.Obscured)
        {
            text.text = BuildObjectiveString();
        }
        else
        {
            // While obscured the real objective is hidden behind a grey placeholder string.
            text.text = "<color=#888888>" + GameManager.GetString("Obj_Unknown") + "</color>";
        }
    }
    void RefreshStarIcon()
    {
        if (starIcon == null)
        {
            return;
        }

        switch (passState)
        {
            case PassState.Obscured:
                starIcon.sprite = starUncollected;
                starIcon.color = starIconFaded;
                break;
            case PassState.NotYetPassed:
                starIcon.sprite = starUncollected;
                starIcon.color = Color.white;
                break;
            case PassState.Passed:
                starIcon.sprite = starCollected;
                starIcon.color = Color.white;
                break;
        }
    }

    void RefreshHighlight()
    {
        if (highlight == null)
        {
            return;
        }

        switch (highlightState)
        {
            case HighlightState.NotHighlighted:
                highlight.SetActive(false);
                break;
            case HighlightState.Highlighted:
                highlight.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// t runs from 0, collapsed, to 1, expanded. The three curves let the layout, text fade and
    /// backing/highlight fade move at different rates from the same t.
    /// </summary>
    public void TransitionSet(float t)
    {
        lastTrans = t;
        // per-group eases used at runtime to separate out motion
        float smoothVal = smooth.Evaluate(t);
        float quickVal = quickfade.Evaluate(t);
        float superVal = superquickfade.Evaluate(t);
        
        // object text shrinks as it goes (replaces ObjectiveSlot scaling)
        float objTextScale = Mathf.Lerp(collapsedScale, 1f, t);
        Vector2 objTextSize = objTextContTo * objTextScale;
        objTextContLE.minWidth = objTextSize.x;
        objTextContLE.minHeight = objTextSize.y;

        // backing always shrinks over the entire length of the t
        backing.alpha = superVal;

        // text scales inside the backing (smaller but not proportional)
        float objTextSlotScale = (objTextSize.x - 10f) / (objTextContTo.x - 10f);
        textRect.localScale = new Vector3(objTextSlotScale, objTextSlotScale, 1f);

        // hightlight
        float highVal = Mathf.Lerp(0f, 1f, superVal);
        highlightCG.alpha = highVal;

        // The current target, and a passed final star, stay fully visible with a white star at
        // every t. Other rows fade their text and dim the star as they collapse.
        if (highlightState == HighlightState.Highlighted || (passState == PassState.Passed && finalStar))
        {
            // highlight always supercedes passed
            textCG.alpha = 1f;
            text.enabled = true;
            
            SetCol(starIcon, Color.white);
        }
        else
        {
            textCG.alpha = Mathf.Lerp(0f, 1f, quickVal);
            // The text component is disabled at zero alpha.
            text.enabled = textCG.alpha != 0f;
            if (passState == PassState.Obscured)
            {
                SetCol(starIcon, starIconFaded);
            }
            else
            {
                // when not highlighted, the star can be slightly faded when not expanded
                SetCol(starIcon, Color.Lerp(starIconFaded, Color.white, smoothVal));
            }

            // don't let the height of the star slot get too small (it creeps when not "Highlighted")
            objTextContLE.minHeight *= smoothVal;
        }

        // star always floats in front of everything
        starIcon.GetComponent<Canvas>().overrideSorting = (lastTrans > 0);

        // star style transition
        Vector2 starContSize = Vector2.Lerp(starContFrom, starContTo, smoothVal);
        starContLE.minWidth = starContSize.x;
        starContLE.minHeight = starContSize.y;
    }

    /// <summary>
    /// Reapplies the last t, so visuals set by a state change match the current expand level.
    /// </summary>
    public void TransitionRefresh()
    {
        TransitionSet(lastTrans);
    }

    /// <summary>
    /// Reads the layout elements' current sizes as the expanded targets. It must run before any
    /// TransitionSet call overwrites those sizes.
    /// </summary>
    void SetupTransition()
    {
        // store design sizes for transitions
        objTextContTo = new Vector2(objTextContLE.minWidth, objTextContLE.minHeight);
        textSizeTo = text.fontSize;

        starContLE = starCont.GetComponent<LayoutElement>();
        starContTo = new Vector2(starContLE.minWidth, starContLE.minHeight);
    }

    /// <summary>
    /// Hides the image outright when the colour is fully transparent, rather than drawing it at
    /// zero alpha.
    /// </summary>
    void SetCol(Image image, Color c)
    {
        image.enabled = c.a != 0f;
        image.color = c;
    }
    
    /// <summary>
    /// Returns null without a ChallengeManager, and an empty string for a race format not listed.
    /// The localisation keys come from the format's enum name, with a second "2" key for the
    /// variant that includes a time.
    /// </summary>
    string BuildObjectiveString()
    {
        if (ChallengeManager.instance == null)
        {
            return null;
        }
        
        string s = string.Empty;
        ChallengeManager.RaceFormat format = ChallengeManager.instance.raceFormat;
        Google2u.ChallengesRow challenge = ChallengeManager.instance.challenge;
        float time = 0f;
        switch (star)
        {
            case Star._1:
                time = challenge._PassTime;
                break;
            case Star._2:
                time = challenge._PassTime2;
                break;
            case Star._3:
                time = challenge._PassTime3;
                break;
        }

        string timeAsString = GameManager.FormatTime(time);
        if (GameManager.isArabic)
        {
            timeAsString = ArabicSupport.ArabicFixer.FixNumbers(timeAsString);
        }

        // Each inserted value is wrapped in the colour tags, and the localised strings place them
        // with {0} and {1}.
        string valueFormat = GameManager.ParseColorTags("<c>{0}</>");
        string objectiveText = GameManager.GetString("Obj_" + format);
        string objectiveTextWithTime = GameManager.GetString("Obj_" + format + "2");

        switch (format)
        {
            case ChallengeManager.RaceFormat.UnlimitedLaps:
                s = string.Format(objectiveText, string.Format(valueFormat, timeAsString));
                break;
            case ChallengeManager.RaceFormat.TimeTrial:
                // time trials auto-pass on time
                if (time == 0)
                {
                    s = objectiveText;
                }
                else
                {
                    s = string.Format(objectiveTextWithTime, string.Format(valueFormat, timeAsString));
                }
                break;
            case ChallengeManager.RaceFormat.XLapsUnderY:
                // $(1) laps under $(2)
                s = string.Format(objectiveText, string.Format(valueFormat, challenge._LapsRequired), string.Format(valueFormat, timeAsString));
                break;
            case ChallengeManager.RaceFormat.Tutorial:
                s = objectiveText;
                break;
            case ChallengeManager.RaceFormat.TimeLimit:
                s = objectiveText;
                break;
            case ChallengeManager.RaceFormat.ReachTheFinish:
                s = objectiveText;
                break;
            case ChallengeManager.RaceFormat.Endurance:
                if (time == 0)
                {
                    s = string.Format(objectiveText, string.Format(valueFormat, challenge._LapsRequired));
                }
                else
                {
                    s = string.Format(objectiveTextWithTime, string.Format(valueFormat, challenge._LapsRequired), string.Format(valueFormat, timeAsString));
                }
                break;
            case ChallengeManager.RaceFormat.XLaps:
                s = string.Format(objectiveText, string.Format(valueFormat, challenge._LapsRequired));
                break;
            case ChallengeManager.RaceFormat.GhostRace:
                s = objectiveText;
                break;
            case ChallengeManager.RaceFormat.Cinematic:
                s = objectiveText;
                break;
        }

        return s;
    }

    /// <summary>
    /// Both effects are parented to the star icon and centred on it. They are scaled from 0.5 when
    /// collapsed to 1 when expanded, so lastTrans 0.5 gives 0.75. When fully expanded they are also
    /// moved depthFudge units toward the camera.
    /// </summary>
    void SpawnPassedFX()
    {
        GameObject go = Instantiate(UIChallengeBurst);
        go.transform.SetParent(starIcon.transform);
        go.transform.localPosition = Vector3.zero;
        if (isExpanded)
        {
            go.transform.localPosition += new Vector3(0, 0, -depthFudge);
        }
        go.transform.localScale = Vector2.Lerp(new Vector2(0.5f, 0.5f), new Vector2(1f, 1f), lastTrans);
        go.transform.localRotation = Quaternion.identity;

        go = Instantiate(UIChallengeShockwave, transform.position, Quaternion.identity);
        go.transform.SetParent(starIcon.transform);
        go.transform.localPosition = Vector3.zero;
        if (isExpanded)
        {
            go.transform.localPosition += new Vector3(0, 0, -depthFudge);
        }
        go.transform.localScale = Vector2.Lerp(new Vector2(0.5f, 0.5f), new Vector2(1f, 1f), lastTrans);
        go.GetComponent<UIChallengeShockwave>().StartShockwave(100f, global::UIChallengeShockwave.Colour.LevelComplete);
    }
    
    /// <summary>
    /// The star image must be the container's first child. SetupTransition then captures the design
    /// sizes, so this call has to come before any transition is applied.
    /// </summary>
    public void SetStar(GameObject go)
    {
        starCont = go;
        starIcon = starCont.transform.GetChild(0).GetComponent<Image>();

        SetupTransition();
    }
}
