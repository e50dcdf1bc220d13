/*
 * Drives one challenge node on the galaxy map UI. After Init it reads the player's saved record
 * and the story chapter, picks a button state (hidden, locked, unlocked or one of three completed
 * levels) and repaints sprites, text, glows and crown to match. State changes go through
 * SetButtonState, which switches visibility and interactivity, plays scale animations, bursts and
 * sounds, and awards coins when an unlocked node becomes completed. While locked, the node listens
 * to the unlock line and re-evaluates each time the line moves past it. Clicks go to the
 * controller, which can open a popup; the node tweens to the popup position and back, and reports
 * each move through hasMoved for the IFancyLine members.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class ChallengeControl : MonoBehaviour, IFancyLine
{
    /// <summary>
    /// Declaration order matters because the code compares states with &lt; and &gt;=: hidden &lt;
    /// locked &lt; unlocked &lt; the completed levels. NONE means no state has been chosen yet.
    /// </summary>
    public enum ButtonStateEnum 
    {
        NONE,
        hidden,
        locked,
        unlocked,
        completed,
        completed2,
        completed3
    }

    public enum ChallengeAppearance
    {
        Standard,
        SecurityNexus,
        ThePrism
    }

    GalaxyUIController controller;
    UnlockLine unlockLine;
    bool hasBeenInit;

    /// <summary>
    /// Stays -1 until Init. leaderboardID, isRogue and the coin and name lookups index challenge
    /// rows with it, so they must not run before Init.
    /// </summary>
    int _challengeID = -1;

    Vector3 originalPos;

    int starsTotal = 0;
    int starsAwarded = 0;

    /// <summary>
    /// Indexed directly by starsTotal and starsAwarded, so the four entries cover 0 to 3 stars.
    /// </summary>
    public Sprite[] starsAvailableSprites = new Sprite[4];
    public Sprite[] starsAwardedSprites = new Sprite[4];
    /// <summary>
    /// Entry 0 is shown while the node is locked, and entry 1 once it is unlocked or completed.
    /// </summary>
    [FormerlySerializedAs("finalCoreSprites")] public Sprite[] thePrismSprites = new Sprite[2];	

    [Header("References")]
    public CanvasGroup buttonContainer;
    public Button button;
    public TextMeshProUGUI text;
    public Image back;
    public Image front;
    public Image leaderboardGlow;
    public Image rogueGlow;
    public Image crown;

    [Header("sprite references")]
    public Sprite disabledSprite;

    [Header("PopUp")]
    public GameObject popupRef;
    RectTransform popup;

    [Header("Animation curves")]
    public AnimationCurve animateAppear;
    public AnimationCurve animatePulse;

    [Header("FX refs")]
    public GameObject UIChallengeBurst;
    public GameObject UIChallengeShockwave;

    [Header("Text cols")]
    public Color textNormal;
    public Color textCompleted;


    [Header("Sound")]
    [SoundGroup] public string appear;
    [SoundGroup] public string starAwarded;

	[Header("Rendering settings")] 
	public bool optimiseRendering = true;
	
    /// <summary>
    /// Set once ConfigureVisualElements has shifted the text and crown, so the offset is applied
    /// only once.
    /// </summary>
    bool visualElementsConfigured;

    /// <summary>
    /// Saved by MoveToPopup and restored by ResetMove, so the node returns to its draw order after
    /// the popup closes.
    /// </summary>
    int siblingIndex = -1;

    /// <summary>
    /// True while AnimateAppear waits and starts scaling. It also keeps fancyRenderReady false
    /// during that time.
    /// </summary>
    [HideInInspector] public bool busyAnimating = false;

    // the node is hidden until this challenge is completed
    [HideInInspector] public int prerequisiteChallenge = -1;
    // the node stays locked until this challenge is completed
    [HideInInspector] public int prerequisiteChallengeUnlock = -1;
    // the challenge is available after a certain chapter is reached (story line progression)
    [SpaceAttribute(20f), HideInInspector] public StoryManager.Chapter availableChapter;

    [HideInInspector] public bool impedeUnlockline;

    [HideInInspector] 
    public ChallengeAppearance challengeAppearance;

    [HideInInspector] 
    public bool showInteractionHint;
    /// <summary>
    /// Handle to the running ShowInteractionHint loop. It is null when no loop runs, which
    /// RefreshVisuals checks to avoid starting a second one.
    /// </summary>
    IEnumerator interactionHintCo;

    [HideInInspector] public bool replayable = true;

    /// <summary>
    /// Reads the _Leaderboard column of this challenge's row; any value above -1 counts as having a
    /// leaderboard.
    /// </summary>
    int leaderboardID { get { return GameManager.instance.challenges.Rows[_challengeID]._Leaderboard; } }
    public int challengeID { get { return _challengeID; } }

    bool isLeaderboard { get { return leaderboardID > -1; } }

    /// <summary>
    /// Any _RogueMode above -1 counts as rogue here, while AnimateAppear uses the stricter test
    /// &gt; 0.
    /// </summary>
    public bool isRogue { get { return GameManager.instance.challenges.Rows[_challengeID]._RogueMode > -1; } }

    bool _visible = true;
    /// <summary>
    /// Hides the node only through CanvasGroup alpha; the separate interactable flag stops input.
    /// </summary>
    bool visible
    {
        get { return _visible; }
        set
        {
            _visible = value;
            GetComponent<CanvasGroup>().alpha = _visible ? 1 : 0;
        }
    }

    bool _interactable = true;//can this button be pressed?
    /// <summary>
    /// Keeps the Button and the container's CanvasGroup in step, so a non-interactable node neither
    /// responds to input nor blocks raycasts.
    /// </summary>
    bool interactable
    {
        get { return _interactable; }
        set
        {
            _interactable = value;
            button.interactable = value;
            buttonContainer.GetComponent<CanvasGroup>().interactable = value;
            buttonContainer.GetComponent<CanvasGroup>().blocksRaycasts = value;
        }
    }

    ButtonStateEnum _buttonState;
    public ButtonStateEnum buttonState { get { return _buttonState; } }

    void Awake()
    {
        // Subscribed for the object's whole lifetime, so the text follows language changes even
        // while the node is disabled. RefreshText returns early before Init.
        GameManager.Event_GameManager_LanguageChanged += RefreshText;
    }

    void OnEnable()
    {
        // OnDisable removes the crown subscription, so it is made again here. Before Init there is
        // no leaderboard id to look up.
        if (hasBeenInit) ConfigureCrown();
        // Before Init the state is NONE, so no branch of RefreshVisuals changes anything and
        // RefreshText returns early.
        RefreshVisuals();
    }

    void OnDisable()
    {
        // Removes the subscription made in ConfigureCrown (during Init, then on each OnEnable).
        if (GameServicesManager.instance)
        {
            GameServicesManager.GSManager_LeaderboardDataChanged -= OnLeaderboardDataChanged;
        }

        // An appear cut short by the disable leaves the node at full size and ready.
        if (busyAnimating)
        {
            busyAnimating = false;
            buttonContainer.GetComponent<RectTransform>().localScale = Vector3.one;
        }

        // Stops the hint loop. RefreshVisuals starts a new one once the node is active and
        // unlocked again.
        if (showInteractionHint && interactionHintCo != null)
        {
            this.StopCoroutine(interactionHintCo);
            interactionHintCo = null;
        }
    }

    void OnDestroy()
    {
        GameManager.Event_GameManager_LanguageChanged -= RefreshText;
    }

    bool unlockLinePassed
    {
        // Compares local x values. With the line at 500 and the node at 480 this gives true, so
        // the node counts as passed.
        get { return unlockLine.transform.localPosition.x >= transform.localPosition.x; }
    }

    bool _subscribedToUnlockLineMoving = false;
    /// <summary>
    /// The flag records whether OnUnlockLineMoving is attached, so repeated calls neither
    /// double-subscribe nor remove a handler twice.
    /// </summary>
    private void TrackUnlockLineMoving(bool track)
    {
        if (_subscribedToUnlockLineMoving != track)
        {
            if (track)
            {
                unlockLine.Event_UnlockLine_Moved += OnUnlockLineMoving;
            }
            else
            {
                unlockLine.Event_UnlockLine_Moved -= OnUnlockLineMoving;
            }

            _subscribedToUnlockLineMoving = track;
        }
    }

    /// <summary>
    /// Re-evaluates only after the line has passed. Because the call is not immediate, a
    /// locked-to-unlocked change pulses and plays the appear sound.
    /// </summary>
    void OnUnlockLineMoving()
    {
        if (unlockLinePassed)
        {
            UpdateFromPlayerData(false);
        }
    }


    /// <summary>
    /// Does nothing if the state is unchanged. Both the animation switch and the coin check run
    /// before _buttonState is written, so buttonState there still holds the previous state.
    /// </summary>
    void SetButtonState(ButtonStateEnum newState, bool immediate = false)
    {
        if (newState == buttonState)
        {
            return;
        }

        switch (newState)
        {
            case ButtonStateEnum.hidden:
                TrackUnlockLineMoving(false);
                visible = false;
                interactable = false;
                break;
            case ButtonStateEnum.locked:
                // Only locked nodes follow the unlock line, since passing the line can only change
                // a locked node.
                TrackUnlockLineMoving(true);
                visible = true;
                interactable = false;
                break;
            case ButtonStateEnum.unlocked:
                TrackUnlockLineMoving(false);
                visible = true;
                interactable = true;
                break;
            case ButtonStateEnum.completed:
            case ButtonStateEnum.completed2:
            case ButtonStateEnum.completed3:
                TrackUnlockLineMoving(false);
                visible = true;
                interactable = true;
                // Init passes immediate, so completions loaded from saved data show no burst and
                // play no sound.
                if (!immediate)
                {
                    var burst = Instantiate(UIChallengeBurst);
                    burst.transform.SetParent(this.transform);
                    burst.transform.localPosition = Vector3.zero;
                    burst.transform.localScale = Vector3.one;
                    burst.transform.localRotation = Quaternion.identity;
                    MasterAudio.PlaySound3DFollowTransformAndForget(starAwarded, transform, 0.4f);
                }
                break;
        }

        if (!immediate)
        {
            // The animation is chosen by the previous state: from hidden the node scales in from
            // zero; from locked it pulses and plays the appear sound; from anything else,
            // including NONE, it only pulses.
            switch (buttonState)
            {
                case ButtonStateEnum.hidden:
                    StartCoroutine(AnimateAppear());
                    break;
                case ButtonStateEnum.locked:
                    StartCoroutine(AnimatePulse());
                    MasterAudio.PlaySound3DFollowTransformAndForget(appear, transform);
                    break;
                default:
                    StartCoroutine(AnimatePulse());
                    break;
            }

            // Coins are paid only for a live change from unlocked to a completed level. A load
            // with immediate, a jump from locked, or a rise from completed to completed2 pays
            // nothing.
            if (buttonState == ButtonStateEnum.unlocked && newState >= ButtonStateEnum.completed)
            {
                var coinsAwarded = GameManager.instance.challenges.Rows[_challengeID]._Coins;
                if (coinsAwarded != 0)
                {
                    StoryManager.instance.AwardCoins(coinsAwarded);
                }
            }
        }

        _buttonState = newState;
        RefreshVisuals();
    }

    public void Init(GalaxyUIController galaxyController, int challengeId)
    {
        // A second call only logs. It still reassigns every field, subscribes to the crown event
        // again and registers with the controller again.
        if (hasBeenInit)
        {
            Debug.LogError("Control is being initialised a second time.");
        }

        controller = galaxyController;
        unlockLine = controller.unlockLineRef.GetComponent<UnlockLine>();
        _challengeID = challengeId;
        hasBeenInit = true;
        // Saved before UpdatePosition, which keeps this position's x and y and changes only z.
        originalPos = transform.localPosition;
        UpdatePosition();
        ConfigureCrown();
        // Immediate, so the loaded state appears without animation, burst, sound or coins.
        UpdateFromPlayerData(true);
        controller.RegisterChallengeControl(this);
        // Runs after UpdateFromPlayerData because it needs starsTotal.
        ConfigureVisualElements();
        if (optimiseRendering)
        {
            // Moves the text and the button under the parent on successive frames.
            StartCoroutine(OptimiseRendering());
        }
    }

    // clears the moved flag at the end of the frame in which the control moved
    void Update()
    {
        if (hasMoved)
        {
            // Clears the flag only after the frame ends, so other readers in this frame still see
            // true. While moving is set, hasMoved stays true anyway.
            StartCoroutine(Extensions.InvokeActionOnEndOfFrame(() => hasMoved = false));
        }
    }

    /// <summary>
    /// Checks are applied in priority order: chapter gate, then hidden prerequisite, then earned
    /// stars, then the unlock line and unlock prerequisite. For example, with the chapter reached,
    /// the prerequisite done and 2 stars, the result is completed2 wherever the line is.
    /// </summary>
    public void UpdateFromPlayerData(bool immediate = false)
    {
        // update DATA from PLAYERDATA
        var playerData = PlayerData.instance.GetChallengeDataRecord(_challengeID);
        var storyInfo = StoryManager.instance.GetStoryInfo();
        starsTotal = playerData.starsAvailable;
        starsAwarded = playerData.starsAwarded;

        ButtonStateEnum newState = ButtonStateEnum.NONE;

        // handle unlock here
        if (storyInfo.chapter < availableChapter)
        {
            newState = ButtonStateEnum.hidden;
        }
        else
        {	
            // Any completion state other than Incomplete satisfies the prerequisite.
            if (prerequisiteChallenge >= 0 && PlayerData.instance.GetChallengeDataRecord(prerequisiteChallenge).completionState == PlayerData.ChallengeDataRecord.CompletionState.Incomplete)
            {
                newState = ButtonStateEnum.hidden;
            }
            else if (starsAwarded > 0)
            {
                if (starsAwarded == 3)
                {
                    newState = ButtonStateEnum.completed3;
                }
                else if (starsAwarded == 2)
                {
                    newState = ButtonStateEnum.completed2;
                }
                else
                {
                    newState = ButtonStateEnum.completed;
                }
            }
            else 
            {
                // unlock once the unlockLine has passed the button
                if (!unlockLinePassed)
                {
                    newState = ButtonStateEnum.locked;
                }
                else
                {
                    // The line has passed, but the unlock prerequisite is still incomplete. The
                    // node stays locked and keeps listening, so each later line move re-checks it.
                    if (prerequisiteChallengeUnlock >= 0 && PlayerData.instance.GetChallengeDataRecord(prerequisiteChallengeUnlock).completionState == PlayerData.ChallengeDataRecord.CompletionState.Incomplete)
                    {
                        newState = ButtonStateEnum.locked;
                    }
                    else
                    {
                        newState = ButtonStateEnum.unlocked;
                    }
                }
            }
        }


        if (newState != ButtonStateEnum.NONE)
        {
            SetButtonState(newState, immediate);
        }
	}
	

    bool _hasMoved;

    [HideInInspector]
    public bool hasMoved
    {
        // Also true for the whole length of a tween, so fancyRefreshRequired stays set while the
        // node moves.
        get { return _hasMoved || moving; }
        private set { _hasMoved = value; }
    }
	
    bool moving;

    // handles visibility and button states, no logic
    void RefreshVisuals()
    {
        // Only a Complete100Percent record gets the completed text colour.
        bool is100 = false;
        if (challengeID > -1)
        {
            var record = PlayerData.instance.GetChallengeDataRecord(challengeID);
            is100 = record.completionState == PlayerData.ChallengeDataRecord.CompletionState.Complete100Percent;
        }
        switch (buttonState)
        {
            case ButtonStateEnum.hidden:
                text.enabled = false;
                back.enabled = false;
                front.enabled = false;
                leaderboardGlow.gameObject.SetActive(false);
                rogueGlow.gameObject.SetActive(false);
                break;
            case ButtonStateEnum.locked:
                // Locked Standard nodes hide their name, while the other appearances show it.
                text.enabled = (challengeAppearance != ChallengeAppearance.Standard);
                text.color = textNormal;
                back.enabled = true;
                front.enabled = false;
                switch (challengeAppearance)
                {
                    case ChallengeAppearance.Standard:
                        back.sprite = disabledSprite;
                        break;
                    case ChallengeAppearance.ThePrism:
                        back.sprite = thePrismSprites[0];
                        break;
                    case ChallengeAppearance.SecurityNexus:
                        // SecurityNexus shows its star-count sprite even while locked; starsTotal
                        // 3 selects starsAvailableSprites[3].
                        back.sprite = starsAvailableSprites[starsTotal];
                        break;
                }
                leaderboardGlow.gameObject.SetActive(isLeaderboard);
                // Glows shrink to 0.45 while locked and return to full size once unlocked or
                // completed.
                leaderboardGlow.transform.localScale = new Vector3(0.45f, 0.45f, 1f);
                rogueGlow.gameObject.SetActive(isRogue);
                rogueGlow.transform.localScale = new Vector3(0.45f, 0.45f, 1f);
                break;
            case ButtonStateEnum.unlocked:
                text.enabled = true;
                text.color = textNormal;
                back.enabled = true;
                front.enabled = false;
                switch (challengeAppearance)
                {
                    case ChallengeAppearance.Standard:
                        back.sprite = starsAvailableSprites[starsTotal];
                        break;
                    case ChallengeAppearance.ThePrism:
                        back.sprite = thePrismSprites[1];
                        break;
                    case ChallengeAppearance.SecurityNexus:
                        back.sprite = starsAvailableSprites[starsTotal];
                        break;
                }
                leaderboardGlow.gameObject.SetActive(isLeaderboard);
                leaderboardGlow.transform.localScale = Vector3.one;
                rogueGlow.gameObject.SetActive(isRogue);
                rogueGlow.transform.localScale = Vector3.one;
                // Starts the hint loop only once (the null check) and only on an active object,
                // since StartCoroutine needs one.
                if (gameObject.activeInHierarchy && showInteractionHint && interactionHintCo == null)
                {
                    interactionHintCo = ShowInteractionHint();
                    this.StartCoroutine(interactionHintCo); 
                }
                break;
            case ButtonStateEnum.completed:
            case ButtonStateEnum.completed2:
            case ButtonStateEnum.completed3:
                text.enabled = true;
                if (is100)
                {
                    text.color = textCompleted;
                }
                else
                {
                    text.color = textNormal;
                }
                back.enabled = true;
                front.enabled = true;
                // The front shows earned stars over the back's available stars: 2 of 3 uses
                // starsAwardedSprites[2] over starsAvailableSprites[3]. At 3 of 3 the back is
                // hidden.
                front.sprite = starsAwardedSprites[starsAwarded];
                switch (challengeAppearance)
                {
                    case ChallengeAppearance.Standard:
                        back.enabled = starsTotal != starsAwarded;//hide back element when all stars are earned
                        back.sprite = starsAvailableSprites[starsTotal];
                        break;
                    case ChallengeAppearance.ThePrism:
                        back.sprite = thePrismSprites[1];
                        break;
                    case ChallengeAppearance.SecurityNexus:
                        back.enabled = starsTotal != starsAwarded;//hide back element when all stars are earned
                        back.sprite = starsAvailableSprites[starsTotal];
                        break;
                }
                leaderboardGlow.gameObject.SetActive(isLeaderboard);
                leaderboardGlow.transform.localScale = Vector3.one;
                rogueGlow.gameObject.SetActive(isRogue);
                rogueGlow.transform.localScale = Vector3.one;
                // Completing the challenge ends the interaction hint.
                if (showInteractionHint && interactionHintCo != null)
                {
                    StopCoroutine(interactionHintCo); 
                    interactionHintCo = null;
                }
                 
                break;
        }
        // The text is refreshed on every repaint, which also applies ConfigureVisualElements once
        // stars are known.
        RefreshText();
    }

    void RefreshText()
    {
        // Before Init there is no challenge row to name, and the language event can arrive this
        // early.
        if (!hasBeenInit)
        {
            return;
        }

        ConfigureVisualElements();
        // The localised name is looked up by the challenge row's name.
        text.text = GameManager.GetString(GameManager.instance.challenges.rowNames[challengeID], false);
    }

    void ConfigureVisualElements()
    {
        // Skips when the offset is already applied or starsTotal is 0, so a later call with stars
        // loaded can still apply it.
        if (visualElementsConfigured|| starsTotal == 0)
        {
            return;
        }

        // Each missing star shifts the text 7 left and the crown 3.5 down: starsTotal 1 gives 14
        // and 7, and 3 stars gives no shift.
        text.transform.localPosition -= new Vector3(7f * (3 - starsTotal), 0);
        crown.transform.localPosition -= new Vector3(0, 3.5f * (3 - starsTotal));
        visualElementsConfigured = true;
    }
    
    IEnumerator OptimiseRendering()
    {
        yield return null;
        // After reparenting, the text and button follow the parent's child order and draw last
        // among its children, and they no longer move with this node's transform.
        text.transform.SetParent(this.transform.parent);
        text.transform.SetAsLastSibling();

        yield return null;
        button.transform.SetParent(this.transform.parent);
        button.transform.SetAsLastSibling();
    }

    // handles this control's position
    public void UpdatePosition()
    {
        // While a popup is open, the node sits at the popup position and layout updates are
        // skipped. ClosePopup clears popup before moving back.
        if (popup)
        {
            return;
        }

        transform.localPosition = targetPos;
        hasMoved = true;
    }

    private Vector3 targetPos => CalcTargetPos();

    /// <summary>
    /// Depth comes from the distance to the unlock line. At distance 0, t is 0 and z becomes z*0.1
    /// - 5; at 400 or more, z is unchanged. With z 10 and distance 200, t is 0.5 and z is 10*0.55 -
    /// 2.5 = 3.
    /// </summary>
    Vector3 CalcTargetPos()
    {
        var unlockLinePos = unlockLine.transform.localPosition;
		float dist = Mathf.Abs(unlockLinePos.x - originalPos.x);
        var pos = originalPos;	
        float t = Mathf.InverseLerp(0, 400, dist);
        pos.z = pos.z * Mathf.Lerp(0.1f,1,t) - 5*(1-t);
        return pos;
    }


    // this gets called when the button is clicked
    public void OnClick()
    {
        if (!hasBeenInit)
        {
            return;
        }

        // Clicks before Init are ignored; otherwise the controller decides what happens.
        controller.ChallengeControlCallback(this);
    }

    public void OpenPopup()
    {
        // Cancels this object's tweens first, even when a popup already exists.
        LeanTween.cancel(gameObject);

        if (popup != null)
            return;
        var rect = GetComponent<RectTransform>();
        popup = Instantiate(popupRef).GetComponent<RectTransform>();
        popup.SetParent(rect);
        // As first sibling, the popup draws behind the node's own elements.
        popup.SetAsFirstSibling();
        popup.localScale = Vector3.one;
        popup.localPosition = Vector3.zero;
        popup.localRotation = Quaternion.identity;
        popup.GetComponent<PopUpController>().Init(challengeID, controller, this);
        popup.GetComponent<PopUpController>().TransitionIn();

        StartCoroutine(MoveToPopup());

        // The node is disabled while the popup is open; ResetMove re-enables it.
        interactable = false;
    }

    public void ClosePopup(bool immediate = false)
    {
        if (popup)
        {
            popup.GetComponent<PopUpController>().TransitionOut(immediate);
            // Cleared at once so UpdatePosition and OpenPopup work again while the old popup
            // transitions out.
            popup = null;

            MoveBack(immediate);
        }
    }


    IEnumerator MoveToPopup()
    {
        text.enabled = false;
        
        // Moving to last sibling draws the node above its neighbours; the saved index lets
        // ResetMove restore the order.
        siblingIndex = transform.GetSiblingIndex();
        transform.SetAsLastSibling();
        
        Vector3 newPos = controller.popupPos.transform.localPosition;
        newPos.x = originalPos.x;

        float contentWidth = controller.scrollContentRef.GetComponent<RectTransform>().sizeDelta.x;
        // Keeps the node inside the scroll content. With width 2000, x 100 becomes 240 and x 1800
        // becomes 1600.
        newPos.x = Mathf.Clamp(newPos.x, 240, contentWidth - 400);

        // Keeps hasMoved true for the length of the tween.
        moving = true;

        var id = LeanTween.move(GetComponent<RectTransform>(), newPos, 0.2f).setEase(LeanTweenType.easeOutCubic).id;
        yield return StartCoroutine(id.WaitForLeanTween());


        moving = false;
        hasMoved = true;
    }

    void MoveBack(bool immediate = false)
    {
        if (immediate)
        {
            ResetMove();
        }
        else
        {
            StartCoroutine(MoveBackAnim());
        }
    }

    IEnumerator MoveBackAnim()
    {
		moving = true;

        // targetPos is read once at the start, so the tween aims at the layout position for where
        // the line is now.
        var id = LeanTween.move(GetComponent<RectTransform>(), targetPos, 0.45f).setEase(LeanTweenType.easeOutCubic).id;
		yield return StartCoroutine(id.WaitForLeanTween());

		moving = false;
        hasMoved = true;

        // Snaps to the current target, which may have shifted during the tween, then restores
        // sibling order, input and visuals.
        ResetMove();
	}

    void ResetMove()
    {
        transform.SetSiblingIndex(siblingIndex);
        var rect = GetComponent<RectTransform>();
        rect.localPosition = targetPos;
        hasMoved = true;
        interactable = true;
        RefreshVisuals();
    }


    /// <summary>
    /// The delay grows with distance from the line, so nearer nodes appear first: a distance of 400
    /// waits 0.25 + 0.3 = 0.55 s.
    /// </summary>
    IEnumerator AnimateAppear()
    {
        if (busyAnimating)
        {
            Debug.LogWarning("Animation already in progress.");
            yield break;
        }

        busyAnimating = true;

        var containerRect = buttonContainer.GetComponent<RectTransform>();
        // Starts at zero scale so the node stays invisible until the appear curve runs.
        containerRect.localScale = Vector3.zero;

        var pos = transform.localPosition;
        float delta = Mathf.Abs(pos.x - controller.unlockLineRef.transform.localPosition.x);
        yield return new WaitForSeconds(0.25f + delta * 0.00075f);

        StartCoroutine(AnimateScale(animateAppear, 0.7f));
        MasterAudio.PlaySound3DFollowTransformAndForget(appear, transform);
        if (GameManager.instance.challenges.Rows[_challengeID]._RogueMode > 0)
        {
            CreateShockwave(32f, 0, global::UIChallengeShockwave.Colour.Rogue);
        }

        // Cleared as soon as scaling starts, not when the 0.7 s scale ends.
        busyAnimating = false;
    }

    IEnumerator AnimatePulse()
    {
        var containerRect = buttonContainer.GetComponent<RectTransform>();
        containerRect.localScale = Vector3.one;
        yield return StartCoroutine(AnimateScale(animatePulse, 0.6f));
    }

    /// <summary>
    /// Samples the curve at normalised time from 0 to 1 over the given seconds of Time.time, then
    /// snaps to scale 1 whatever the curve's last value.
    /// </summary>
    IEnumerator AnimateScale(AnimationCurve curve, float time)
    {
        var containerRect = buttonContainer.GetComponent<RectTransform>();

        float start = Time.time;
        while (Time.time < start + time)
        {
            containerRect.localScale = Vector3.one * curve.Evaluate((Time.time - start) / time);
            yield return null;
        }

        containerRect.localScale = Vector3.one;
    }



    public void DEBUGUnlock()
    {
        // Raises only NONE, hidden or locked to unlocked, and never lowers a completed node.
        if (buttonState < ButtonStateEnum.unlocked)
        {
            SetButtonState(ButtonStateEnum.unlocked);
        }
    }

    public void CreateShockwave(float size, float delay, UIChallengeShockwave.Colour col)
    {
        StartCoroutine(CreateShockwaveCO(size, delay, col));
    }

    IEnumerator CreateShockwaveCO(float size, float delay, UIChallengeShockwave.Colour col)
    {
        yield return new WaitForSeconds(delay);
        // Spawned at the node's world position, then parented with unit scale and no rotation.
        var shockwaveGo = Instantiate(UIChallengeShockwave, transform.position, Quaternion.identity);
        shockwaveGo.transform.SetParent(this.transform);
        shockwaveGo.transform.localScale = Vector2.one;
        shockwaveGo.transform.localRotation = Quaternion.identity;

        var shockwave = shockwaveGo.GetComponent<UIChallengeShockwave>();
        shockwave.StartShockwave(size, col);
    }

    /// <summary>
    /// Runs without end until RefreshVisuals (on completion) or OnDisable stops it. Realtime waits
    /// keep it pulsing when the time scale is zero.
    /// </summary>
    IEnumerator ShowInteractionHint()
    {
        while (true)
        {
            CreateShockwave(128, 0, global::UIChallengeShockwave.Colour.InteractionHint);
            yield return new WaitForSecondsRealtime(2);
        }
    }


    private void ConfigureCrown()
    {
        // The crown stays hidden unless the challenge has a leaderboard and the game services
        // manager exists.
        crown.enabled = false;
        if (isLeaderboard && GameServicesManager.instance)
        {
            GameServicesManager.GSManager_LeaderboardDataChanged += OnLeaderboardDataChanged;
            UpdateCrown();
        }
    }

    void OnLeaderboardDataChanged()
    {
        UpdateCrown();
    }

    void UpdateCrown()
    {
        // The crown is shown only while the player ranks first on this leaderboard.
        crown.enabled = GameServicesManager.instance.GetPlayerRank(leaderboardID) == 1;
    }

    /// <summary>
    /// The node is ready once it is past hidden and not in the middle of its appear animation.
    /// </summary>
    public bool fancyRenderReady => buttonState > ButtonStateEnum.hidden && !busyAnimating;
    public bool fancyRefreshRequired => hasMoved;
    public Vector3 fancyRenderPos => transform.localPosition;
}
