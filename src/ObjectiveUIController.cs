/*
 * Runs an objective panel that animates between a collapsed and an expanded layout, driven by a
 * single 0–1 tween value. Show and Hide stop running coroutines and tweens, then start Expand or
 * Collapse. These raise the static events for the current context, set which buttons are visible,
 * and tween through TransitionSet, which lerps colors, heights and spacings and passes the value
 * on to each objective slot. Awake builds three slots from templates and records the current
 * layout as the expanded end. Level events collapse the panel instantly and refresh the lap text,
 * and the button callbacks reach ChallengeManager only while the panel is expanded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ObjectiveUIController : MonoBehaviour {

    public delegate void Broadcast();
    /// <summary>
    /// Static events raised by Expand and Collapse according to the context; because they are
    /// static, handlers are shared by every instance of this component.
    /// </summary>
    public static event Broadcast Event_ObjectiveUI_Paused;
    public static event Broadcast Event_ObjectiveUI_UnPaused;
    public static event Broadcast Event_ObjectiveUI_ResultsShown;
    public static event Broadcast Event_ObjectiveUI_ResulstHidden;

    private RacingUIController racingUI;

    /// <summary>
    /// Defaults to Expanded, the first enum member, until a collapse runs; it is Transitioning for
    /// the whole length of any tween.
    /// </summary>
    private State state;
    private enum State { Expanded, Collapsed, Transitioning }
    private bool waiting;
    private bool isReady { get { return !waiting && state == State.Expanded; } }

    public enum DisplayContext { None, ChallengeIntro, Pause, ChallengeSuccess, ChallengeSuccessWithContinue }
    /// <summary>
    /// Set by Show and read by Expand, Collapse and RefreshButtons; Collapse resets it to None, so
    /// a later collapse raises no events.
    /// </summary>
    private DisplayContext context = DisplayContext.None;

    [Header("buttons")]
    public GameObject buttonGroup;
    public GameObject firstDivider;
    public GameObject continueBtn;
    public GameObject quitBtn;
    public GameObject finishBtn;
    public GameObject resumeBtn;
    public GameObject beginBtn;

    [Header("delays")]
    public float transitionIn = 0.4f;
    public float transitionOut = 0.6f;

    [Header("Objective Slots")]
    public GameObject objSlot;
    public GameObject objSlotIcon;
    private List<ObjectiveSlot> objSlots = new List<ObjectiveSlot>();

    [Header("Audio")]
    public GameObject audioContainer;

    [Header("Transition refs")]
    public RectTransform background;
    public Image backgroundImg;
    /// <summary>
    /// SetupTransition overwrites backgroundCol, the "To" values and the level name and title
    /// backing "From" colors in Awake, so inspector values for those fields are replaced; the other
    /// "From" values come from the inspector.
    /// </summary>
    public Color backgroundCol;
    public TextMeshProUGUI levelName;
    public Color levelNameColFrom;
    public Color levelNameColTo;
    public TextMeshProUGUI title;
    public LayoutElement titleCont;
    public float titleContHeightFrom;
    public float titleContHeightTo;
    public Image titleBacking;
    public Color titleBackingColFrom;
    public Color titleBackingColTo;
    public Image objectiveSlots;
    public Color objectiveSlotsFrom;
    public Color objectiveSlotsTo;
    public VerticalLayoutGroup starV;
    public float starVSpacingFrom;
    public float starVSpacingTo;
    public VerticalLayoutGroup objV;
    public float objVSpacingFrom;
    public float objVSpacingTo;
    public TextMeshProUGUI objExtra;
    public LayoutElement objExtraLE;
    public CanvasGroup buttonGroupCG;

    [Header("Transition curves")]
    public AnimationCurve smooth;
    public AnimationCurve quickfade;
    public AnimationCurve superquickfade;

    /// <summary>
    /// Compared with ChallengeManager's success state so slot animations replay only when the state
    /// has changed; reset to NotYetPassed on each new level.
    /// </summary>
    private ChallengeManager.SuccessState lastSuccessState;


    #region Unity

    private void Awake() {
        // Paired with the removals in OnDestroy so a destroyed panel is not left attached to the
        // static events.
        RenderRigManager.Event_RenderRigManager_NewLevel += OnNewLevel;
        RenderRigManager.Event_RenderRigManager_RefreshUI += OnRefreshUI;
        // Slots are built before anything can call TransitionSet, which reads objSlots[0].
        InitObjectiveSlots();
        SetupTransition();
    }

    private void OnDestroy() {
        RenderRigManager.Event_RenderRigManager_NewLevel -= OnNewLevel;
        RenderRigManager.Event_RenderRigManager_RefreshUI -= OnRefreshUI;
    }

    #endregion

    #region Life cycle

    private void OnNewLevel() {
        // reset the state
        StartCoroutine(Collapse(true));

        // refresh the title
        RefreshLevelName();
        RefreshTitle();
        // Makes the next UpdateCompletionState compare against NotYetPassed for the new level.
        lastSuccessState = ChallengeManager.SuccessState.NotYetPassed;
    }

    private void OnRefreshUI() {
        RefreshObjExtra();
    }

    private void RefreshLevelName() {
        // The row name at the challenge index is used as the localization key for the level name.
        int i = ChallengeManager.instance.challengeIndex;
        string s = GameManager.instance.challenges.rowNames[i];
        levelName.text = GameManager.GetString(s);
    }

    private void RefreshTitle() {
        // The key is built from the enum name; for example, the XLaps format gives
        // "ObjTitle_XLaps".
        string s = "ObjTitle_" + ChallengeManager.instance.raceFormat.ToString();
        title.text = GameManager.GetString(s);
    }

    /// <summary>
    /// Builds the lap indicator: one Obj_Lap1 string per completed lap inside color tags, then
    /// Obj_Lap0 strings up to _LapsRequired. For example, 2 of 5 laps gives two Lap1 in the colored
    /// span and three Lap0. Other formats, or a missing racer entry, clear the text.
    /// </summary>
    private void RefreshObjExtra() {
        string extraText = string.Empty;

        // x Laps
        ChallengeManager.RaceFormat raceFormat = ChallengeManager.instance.raceFormat;
        Google2u.ChallengesRow challenge = ChallengeManager.instance.challenge;
        if ( raceFormat == ChallengeManager.RaceFormat.XLaps ||
             raceFormat == ChallengeManager.RaceFormat.XLapsUnderY ||
             raceFormat == ChallengeManager.RaceFormat.Endurance
        ) {
            ChallengeManager.RacerInfo racerInfo = ChallengeManager.instance.GetRacerInfo(GameManager.instance.player);
            if (racerInfo != null) {
                string lapString = string.Empty;
                int i = 0;
                // XLapsUnderY counts only valid laps; the other lap formats count every recorded
                // lap time.
                int lapsCompleted = raceFormat == ChallengeManager.RaceFormat.XLapsUnderY ? racerInfo.validLaps : racerInfo.lapTimes.Count;
                lapString += "<c>";
                for (; i < lapsCompleted; i++) { lapString += GameManager.GetString("Obj_Lap1"); }
                lapString += "</>";
                // i continues from the first loop, so if the completed laps reach or pass the
                // required count, nothing is added here.
                for (; i < challenge._LapsRequired; i++) { lapString += GameManager.GetString("Obj_Lap0"); }
                extraText += GameManager.ParseColorTags(lapString);
            }
        }

        objExtra.text = extraText;
    }

    
    #endregion

    #region Public Interface

    public void Show(DisplayContext c) {
        // Stops any Expand or Collapse still running before the context is replaced; Expand reads
        // the new context.
        ResetTransition();
        context = c;
        StartCoroutine(Expand());
    }

    public void Hide() {
        // The context is left unchanged so Collapse can raise the matching hidden or unpaused
        // event.
        ResetTransition();
        StartCoroutine(Collapse());
    }

    #endregion

    #region State

    private IEnumerator Expand(bool immediate = false) {

        if (context == DisplayContext.ChallengeSuccess || context == DisplayContext.ChallengeSuccessWithContinue) {
            if (Event_ObjectiveUI_ResultsShown != null) { Event_ObjectiveUI_ResultsShown(); }
        }
        else if (context == DisplayContext.Pause) {
            if (Event_ObjectiveUI_Paused != null) { Event_ObjectiveUI_Paused(); }
        }

        SetButtonsInteractable(false);
        RefreshButtons();
        state = State.Transitioning;
        // The tween starts from the current transitionValue, so reversing partway through carries
        // on from where the panel is, with no jump.
        yield return StartCoroutine(TransitionTo(true, (!immediate) ? transitionIn : 0f));
        state = State.Expanded;

        // The success and intro extras run only after the panel is fully expanded, and the buttons
        // stay non-interactable until they finish.
        if (context == DisplayContext.ChallengeSuccess || context == DisplayContext.ChallengeSuccessWithContinue) {
            yield return StartCoroutine(UpdateCompletionState());
        }
        if (context == DisplayContext.ChallengeIntro) {
            yield return StartCoroutine(HandleChallengeIntro());
        }
        SetButtonsInteractable(true);
    }

    private IEnumerator Collapse(bool immediate = false) {

        if (context == DisplayContext.ChallengeSuccess || context == DisplayContext.ChallengeSuccessWithContinue) {
            if (Event_ObjectiveUI_ResulstHidden != null) { Event_ObjectiveUI_ResulstHidden(); };
        }
        else if (context == DisplayContext.Pause) {
            if (Event_ObjectiveUI_UnPaused != null) { Event_ObjectiveUI_UnPaused(); }
        }

        SetButtonsInteractable(false);
        state = State.Transitioning;
        yield return StartCoroutine(TransitionTo(false, (!immediate) ? transitionOut : 0f));
        state = State.Collapsed;
        context = DisplayContext.None;
    }

    private IEnumerator TransitionTo(bool transIn, float time) {
        // Expanding tweens toward 1 and collapsing toward 0. Ignoring the time scale keeps the
        // tween moving when Time.timeScale is zero, and the completion callback applies the exact
        // end value.
        float to = (!transIn) ? 0f : 1f;
        float from = transitionValue;

        LeanTween.cancel(gameObject);
        int id = LeanTween.value(gameObject, from, to, time).
            setEase(LeanTweenType.easeOutQuint).
            setIgnoreTimeScale(true).
            setOnUpdate((float v) => TransitionSet(v)).
            setOnComplete(() => TransitionSet(to)).id;
        yield return StartCoroutine(id.WaitForLeanTween());
    }

    public IEnumerator UpdateCompletionState() {
        // Returns at once when the success state is unchanged, so reopening the results does not
        // replay the slot animations.
        if (lastSuccessState == ChallengeManager.instance.successState) { yield break; }

        yield return new WaitForSecondsRealtime(0.25f);
        // The slots animate one after another, each finishing its highlight and then its pass
        // animation before the next slot starts.
        foreach (ObjectiveSlot o in objSlots) {
            yield return StartCoroutine(o.RefreshHighlightState());
            yield return StartCoroutine(o.RefreshPassState());
        }

        // if the success state has updated and it's time to refresh (don't wait for visiblity, it won't
        if (state == State.Collapsed) {
            foreach (ObjectiveSlot o in objSlots) { o.TransitionRefresh(); }
        }

        // Recorded only at the end, so a run that is interrupted replays on the next expand.
        lastSuccessState = ChallengeManager.instance.successState;
    }

    public IEnumerator HandleChallengeIntro() {
        // one that was passed is the first that needs a glint
        yield return StartCoroutine(objSlots[0].Glint());
    }

    #endregion

    #region UI

    /// <summary>
    /// The last value applied, and the starting point of the next tween; 0 until the first
    /// TransitionSet call.
    /// </summary>
    private float transitionValue;
    private void TransitionSet(float t) {
        transitionValue = t;

        // The same t is shaped by three curves, so different elements fade or move at different
        // rates during one tween.
        float smoothT = smooth.Evaluate(t);
        float quickFadeT = quickfade.Evaluate(t);
        float superQuickFadeT = superquickfade.Evaluate(t);

        SetCol(backgroundImg, Color.Lerp(Color.clear, backgroundCol, smoothT));

        SetCol(levelName, Color.Lerp(levelNameColFrom, levelNameColTo, quickFadeT));
        titleCont.minHeight = Mathf.Lerp(titleContHeightFrom, titleContHeightTo, smoothT);
        SetCol(title, Color.Lerp(Color.clear, Color.white, quickFadeT));
        SetCol(titleBacking, Color.Lerp(titleBackingColFrom, titleBackingColTo, smoothT));

        SetCol(objectiveSlots, Color.Lerp(objectiveSlotsFrom, objectiveSlotsTo, smoothT));
        objV.spacing = Mathf.Lerp(objVSpacingFrom, objVSpacingTo, smoothT);
        starV.spacing = Mathf.Lerp(starVSpacingFrom, starVSpacingTo, smoothT);

        buttonGroupCG.alpha = superQuickFadeT;
        // The button group is deactivated whenever its curve gives exactly zero alpha.
        buttonGroup.SetActive(buttonGroupCG.alpha != 0f);

        foreach (ObjectiveSlot o in objSlots) { o.TransitionSet(t); }

        // this is for animation, where it gets it from
        objExtraLE.minWidth = objSlots[0].objTextContLE.minWidth;
    }

    /// <summary>
    /// Reads the current component values as the expanded end; the "From" colors are the same
    /// colors with alpha 0. It runs in Awake before any TransitionSet call would overwrite these
    /// values.
    /// </summary>
    private void SetupTransition() {

        // capture 'to' positions
        backgroundCol = backgroundImg.color;
        levelNameColTo = levelName.color;
        levelNameColFrom = levelNameColTo.OverrideAlpha(0f);
        titleContHeightTo = titleCont.minHeight;
        titleBackingColTo = titleBacking.color;
        titleBackingColFrom = titleBackingColTo.OverrideAlpha(0f);
        objectiveSlotsTo = objectiveSlots.color;
        starVSpacingTo = starV.spacing;
        objVSpacingTo = objV.spacing;
    }

    /// <summary>
    /// Graphics at zero alpha are disabled, not just drawn transparent.
    /// </summary>
    private void SetCol(Image image, Color c) { image.enabled = (c.a != 0f); image.color = c; }
    private void SetCol(TextMeshProUGUI label, Color c) { label.enabled = (c.a != 0f); label.color = c; }

    private void ResetTransition() {
        StopAllCoroutines();
        LeanTween.cancel(gameObject);
    }

    #endregion

    #region Button handlers

    private void RefreshButtons() {
        // Despite its name, this flag is also true for Pause. Quit shows while the challenge is
        // not yet passed and Finish shows once it is passed; Continue needs the with-continue
        // context.
        bool inSuccessState = context == DisplayContext.ChallengeSuccess || context == DisplayContext.ChallengeSuccessWithContinue || context == DisplayContext.Pause;
        bool notYetPassed = ChallengeManager.instance.successState == ChallengeManager.SuccessState.NotYetPassed;

        quitBtn.SetActive(inSuccessState && notYetPassed);
        finishBtn.SetActive(inSuccessState && !notYetPassed);
        continueBtn.SetActive(context == DisplayContext.ChallengeSuccessWithContinue);
        firstDivider.SetActive(context == DisplayContext.ChallengeSuccessWithContinue || context == DisplayContext.Pause);
        resumeBtn.SetActive(context == DisplayContext.Pause);
        beginBtn.SetActive(context == DisplayContext.ChallengeIntro);

        audioContainer.SetActive(context == DisplayContext.Pause);
    }

    private void SetButtonsInteractable(bool v) {
        buttonGroup.GetComponent<CanvasGroup>().interactable = v;
    }

    public IEnumerator UpdateObjectives() {
        yield return null;
    }

    #endregion

    #region Objective Slots

    void InitObjectiveSlots() {
        // Three clones are made, with star values 1, 2 and 3 cast to ObjectiveSlot.Star, and the
        // templates are destroyed afterwards.
        for (int i = 1; i <= 3; i++) {
            GameObject slotObj = Duplicate(objSlot);
            GameObject iconObj = Duplicate(objSlotIcon);
            ObjectiveSlot slot = slotObj.GetComponent<ObjectiveSlot>();
            slot.star = (ObjectiveSlot.Star)i;
            slot.SetStar(iconObj);
            objSlots.Add(slot);
        }

        Destroy(objSlot);
        Destroy(objSlotIcon);
    }

   GameObject Duplicate(GameObject template) {
        // The clone is placed under the template's parent with its scale reset to one, since
        // reparenting can change its local scale.
        GameObject copy = Instantiate(template, template.transform.position, template.transform.rotation);
        RectTransform rt = copy.GetComponent<RectTransform>();
        rt.SetParent(template.transform.parent);
        rt.localScale = Vector3.one;
        return copy;
    }

    #endregion

    #region Button Callbacks

    public void Quit() {
        // Each callback is ignored unless the panel has finished expanding.
        if (isReady) { ChallengeManager.instance.ObjectiveUI_QuitCallback(); }
    }

    public void Continue() {
        if (isReady) { ChallengeManager.instance.ObjectiveUI_ContinueCallback(); }
    }

    public void Resume() {
        if (isReady) { ChallengeManager.instance.ObjectiveUI_ResumeCallback(); }
    }

    public void Begin() {
        if (isReady) { ChallengeManager.instance.ObjectiveUI_BeginCallback(); }
    }

    #endregion

}
