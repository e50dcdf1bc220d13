/*
 * Runs one clickable talk or file node on a galaxy map, showing, hiding and animating it from
 * player progress. Init stores the controller and unlock line, derives a state from PlayerData
 * through UpdateFromPlayerData and registers with the controller. SetState then sets visibility
 * and interactability, subscribes or unsubscribes from the unlock line's move event, and starts
 * the appear animation on a change from hidden to shown. Clicks go to the controller, and
 * OpenPopup and ClosePopup slide a file node beside an instantiated popup and back again. The
 * IFancyLine members report readiness, position and whether the node is moving or has just moved.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine.Serialization;

public class MiscControl : MonoBehaviour, IFancyLine
{
    GalaxyUIController controller;
    UnlockLine unlockLine;
    /// <summary>
    /// Set at the end of Init. OnClick ignores clicks until then.
    /// </summary>
    bool hasBeenInit = false;
    public enum ControlType { TalkNode, FileNode };
    public ControlType controlType;

    /// <summary>
    /// Stays -1 until Init sets the id used for PlayerData lookups and controller callbacks.
    /// </summary>
    private int _id = -1;
    public int id => _id;

    /// <summary>
    /// The order matters because SetState and fancyRenderReady test "&gt; State.hidden", so
    /// unlocked and used both count as shown. NONE is only the starting value, so the first
    /// SetState call always sees a change and applies it.
    /// </summary>
    public enum State { NONE, hidden, unlocked, used };
    private State _state = State.NONE;
    public State state => _state;

    public ImageColourCycler unusedColCyclerFile;
    public ImageColourCycler unusedColCyclerTalk;
    public ImageColourCycler unusedColCyclerTalkRogue;

    public bool rogueTalk;
    public Color rogueCol = Color.red;

    public int parentChallenge = -1;

    public bool finalFile;
    public GameObject UIChallengeShockwaveRef;

    #region ColorSettings
    private bool _visible = true;
    /// <summary>
    /// Setting this writes the alpha of this object's CanvasGroup, so the node needs that
    /// component.
    /// </summary>
    private bool visible
    {
        get { return _visible; }
        set
        {
            _visible = value;
            GetComponent<CanvasGroup>().alpha = _visible ? 1f : 0f;
        }
    }

    private bool _interactable = true;
    /// <summary>
    /// Applied to the button and the container's CanvasGroup, so a hidden node neither reacts to
    /// clicks nor blocks raycasts.
    /// </summary>
    private bool interactable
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
    #endregion

    #region UIRefs
    [Header("References")]
    public CanvasGroup buttonContainer;
    public Button button;

    public Image talkImage;

    [FormerlySerializedAs("image")]
    public Image fileImage;

    [Header("sprite references")]
    public Sprite[] talkSprites = new Sprite[2];
    public Sprite[] fileSprites = new Sprite[2];

    [Header("Animation curves")]
    public AnimationCurve animateAppear;
    #endregion

    #region PopUp
    [Header("File PopUp")]
    public GameObject popupRef;
    /// <summary>
    /// Non-null only while a popup is open. OpenPopup returns early when it is set, and ClosePopup
    /// clears it.
    /// </summary>
    RectTransform popup;

    public GameObject glowContainer;
    #endregion

    [Header("Particles")]
    public GameObject fileReveal;
    public GameObject talkReveal;

    #region Audio
    [Header("Sound")]
    [SoundGroup]
    public string fileAppear;
    [SoundGroup]
    public string talkAppear;
    [SoundGroup]
    public string fileAppearSpecial;
    #endregion

    /// <summary>
    /// Captured in Init. MoveBackAnim and ResetMove return the node here after the popup closes.
    /// </summary>
    Vector3 originalPos;

    /// <summary>
    /// True while AnimateAppear runs. It keeps fancyRenderReady false and makes a second
    /// AnimateAppear exit at once.
    /// </summary>
    [HideInInspector]
    public bool busyAnimating = false;
        
    bool hasBeenUsed = false;

    void Awake()
    {
    }

    // Called by MiscMarker.Start
    public void Init(GalaxyUIController controller, ControlType c, int id, bool rogueTalk, int parent, bool finalFile)
    {
        this.controller = controller;
        // Must be fetched before UpdateFromPlayerData, because the talk-node check reads the
        // unlock line's position.
        unlockLine = controller.unlockLineRef.GetComponent<UnlockLine>();
        this.controlType = c;
        this._id = id;
        this.rogueTalk = rogueTalk;
        this.parentChallenge = parent;
        this.finalFile = finalFile;

        hasBeenInit = true;

        originalPos = transform.localPosition;
        
        // Immediate, so nodes already unlocked when the map loads appear without the reveal
        // animation.
        UpdateFromPlayerData(true);
        controller.RegisterMiscControl(this);
    }

    /// <summary>
    /// The state defaults to hidden. A talk node shows once the unlock line has reached it, and a
    /// file node once PlayerData reports it collected. Either one shows as used when PlayerData
    /// marks it used.
    /// </summary>
    public void UpdateFromPlayerData(bool immediate = false)
    {
        if (controlType == ControlType.TalkNode)
            hasBeenUsed = PlayerData.instance.GetTalkUsed(id);
        else
            hasBeenUsed = PlayerData.instance.GetFileUsed(id);

        State targetState = State.hidden;

        if (controlType == ControlType.TalkNode)
        {
            if (unlockLinePassed)
                targetState = hasBeenUsed ? State.used : State.unlocked;
        }
        else
        {
            if (PlayerData.instance.GetFileCollected(id))
                targetState = hasBeenUsed ? State.used : State.unlocked;
        }

        SetState(targetState, immediate);
    }

    bool unlockLinePassed
    {
        get
        {
            // Both values are local x positions. For example, a line at 500 and a node at 480
            // gives true.
            return unlockLine.transform.localPosition.x >= transform.localPosition.x;
        }
    }

    void SetState(State newState, bool immediate = false)
    {
        // Calling with the current state does nothing, so the animation and the visual refresh run
        // only on a real change.
        if (newState == state)
            return;

        switch (newState)
        {
            case State.hidden:
                // Only a hidden talk node listens for line movement so it can reveal itself. File
                // nodes depend on collection, not the line.
                if (controlType == ControlType.TalkNode)
                    TrackUnlockLineMoving(true);
                else
                    TrackUnlockLineMoving(false);

                visible = false;
                interactable = false;
                break;
            case State.unlocked:
            case State.used:
                TrackUnlockLineMoving(false);
                visible = true;
                interactable = true;
                break;
        }

        // Handles initial appearing animation
        if (!immediate && state == State.hidden && newState > State.hidden)
            StartCoroutine(AnimateAppear());

        // Assigned after the animation check, so that check still sees the old state. Moving this
        // line up would stop the hidden-to-shown test from ever matching.
        _state = newState;
        RefreshVisuals();
    }

    bool _subscribedToUnlockLineMoving = false;
    /// <summary>
    /// The flag keeps += and -= paired, so the handler is never added twice or removed when it was
    /// not added.
    /// </summary>
    void TrackUnlockLineMoving(bool subscribe)
    {
        if (_subscribedToUnlockLineMoving != subscribe)
        {
            if (subscribe)
            {
                unlockLine.Event_UnlockLine_Moved += OnUnlockLineMoving;
            }
            else
            {
                unlockLine.Event_UnlockLine_Moved -= OnUnlockLineMoving;
            }
            _subscribedToUnlockLineMoving = subscribe;
        }
    }

    /// <summary>
    /// Acts only once the line has passed. UpdateFromPlayerData then picks unlocked or used,
    /// animated because immediate is false, and SetState unsubscribes.
    /// </summary>
    void OnUnlockLineMoving()
    {
        if (unlockLinePassed)
            UpdateFromPlayerData();
    }

    /// <summary>
    /// Hides the other type's image. The colour cycler runs only in the unlocked (unused) state,
    /// and the glow shows only for a final file.
    /// </summary>
    void RefreshVisuals()
    {
        switch (controlType)
        {
            case (ControlType.TalkNode):
                talkImage.sprite = (state == State.used) ? talkSprites[1] : talkSprites[0];
                talkImage.color = rogueTalk ? rogueCol : Color.white;

                SetUnusedColorCycler(rogueTalk ? unusedColCyclerTalkRogue : unusedColCyclerTalk, state == State.unlocked);

                fileImage.gameObject.SetActive(false);
                break;
            case (ControlType.FileNode):
                fileImage.sprite = (state == State.used) ? fileSprites[1] : fileSprites[0];
                SetUnusedColorCycler(unusedColCyclerFile, state == State.unlocked);

                glowContainer.SetActive(finalFile);

                talkImage.gameObject.SetActive(false);
                break;
        }
    }

    bool _hasMoved = false;

    [HideInInspector]
    public bool hasMoved { get { return _hasMoved || moving; } private set { _hasMoved = value; } }

    private void Update()
    {
        // Each frame in which hasMoved is true schedules clearing the flag through
        // Extensions.InvokeActionOnEndOfFrame, so fancyRefreshRequired stays up for the rest of
        // that frame.
        if (hasMoved)
            StartCoroutine(Extensions.InvokeActionOnEndOfFrame(() => hasMoved = false));
    }

    public bool fancyRenderReady
    {
        get
        {
            // Ready only when unlocked or used and no appear animation is running.
            return this.state > State.hidden && !busyAnimating;
        }
    }

    public bool fancyRefreshRequired
    {
        get
        {
            return hasMoved;
        }
    }

    public Vector3 fancyRenderPos
    {
        get
        {
            return transform.localPosition;
        }
    }

    public void OnClick()
    {
        if(!hasBeenInit)
            return;

        switch(controlType)
        {
            case (ControlType.TalkNode):
                controller.TalkControlCallback(id);
                break;
            case (ControlType.FileNode):
                controller.FileControlCallback(id);
                break;
        }
    }

    public void OpenPopup()
    {
        if (controlType != ControlType.FileNode)
            return;

        // Cancels any tween on this object, such as a running MoveBackAnim, before the early
        // return for an already-open popup.
        LeanTween.cancel(this.gameObject);

        if (popup != null)
            return;

        RectTransform r = GetComponent<RectTransform>();

        GameObject go = Instantiate(popupRef);
        popup = go.GetComponent<RectTransform>();

        // Parented to this node and placed first, so it is drawn before the node's other children.
        popup.SetParent(r);
        popup.SetAsFirstSibling();
        popup.localScale = Vector3.one;
        popup.localPosition = Vector3.zero;
        popup.localRotation = Quaternion.identity;

        popup.GetComponent<FileController>().Init(id, controller);
        popup.GetComponent<FileController>().TransitionIn();

        StartCoroutine(MoveToPopup());

        // Re-enabled by ResetMove once the node is back in place.
        interactable = false;
    }

    /// <summary>
    /// Does nothing when no popup is open. With immediate set, the move back skips the tween.
    /// </summary>
    public void ClosePopup(bool immediate = false)
    {
        if (popup)
        {
            popup.GetComponent<FileController>().TransitionOut(immediate);
            popup = null;

            MoveBack(immediate);
        }
    }

    bool moving = false;
    int siblingIndex = -1;

    IEnumerator MoveToPopup()
    {
        // Remembered so ResetMove can restore the draw order. Moving to last sibling draws the
        // node above its siblings meanwhile.
        siblingIndex = transform.GetSiblingIndex();

        transform.SetAsLastSibling();

        Vector3 newPos = controller.filePopupPos.transform.localPosition;
        // The target x is 250 left of the node, clamped to [300, contentWidth - 340]. For example,
        // a node at 400 gives 150, which clamps to 300; with content width 2000, a node at 2000
        // gives 1750, which clamps to 1660. The y and z values come from filePopupPos.
        newPos.x = transform.localPosition.x - 250f;

        float contentWidth = controller.scrollContentRef.GetComponent<RectTransform>().sizeDelta.x;
        newPos.x = Mathf.Clamp(newPos.x, 300f, contentWidth - 340f);

        // Feeds hasMoved, so renderers refresh throughout the tween.
        moving = true;

        int tweenId = LeanTween.move(GetComponent<RectTransform>(), newPos, 0.3f).setEase(LeanTweenType.easeOutCubic).id;
        yield return StartCoroutine(tweenId.WaitForLeanTween());

        moving = false;
        hasMoved = true;
    }

    void MoveBack(bool immediate = false)
    {
        if (immediate)
            ResetMove();
        else
            StartCoroutine(MoveBackAnim());
    }

    IEnumerator MoveBackAnim()
    {
        moving = true;

        int tweenId = LeanTween.move(GetComponent<RectTransform>(), originalPos, 0.65f).setEase(LeanTweenType.easeOutCubic).id;
        yield return StartCoroutine(tweenId.WaitForLeanTween());

        moving = false;
        hasMoved = true;

        ResetMove();
    }

    void ResetMove()
    {
        // Snaps exactly to originalPos and the saved sibling index, then re-reads PlayerData so
        // changes made while the popup was open show.
        transform.SetSiblingIndex(siblingIndex);
        GetComponent<RectTransform>().localPosition = originalPos;
        hasMoved = true;
        interactable = true;

        UpdateFromPlayerData();
    }

    IEnumerator AnimateAppear()
    {
        if (busyAnimating)
        {
            Debug.LogWarning("Animation already in progress.");
            yield break;
        }

        busyAnimating = true;

        RectTransform r = buttonContainer.GetComponent<RectTransform>();
        // Starts from zero scale. AnimateScale grows it using the animateAppear curve.
        r.localScale = Vector3.zero;

        if (finalFile)
            glowContainer.transform.localScale = Vector3.zero;

        float delta = 0;
        PlayerData.UnlockLineInfo info = PlayerData.instance.GetUnlockLineInfo();

        // The delay is 0.25 s plus 1 ms per unit of x distance from the challenge of the first
        // unhandled awarded star. For example, 800 units away gives 1.05 s, so farther nodes
        // appear later.
        if(info.unhandledAwardedStars.Count > 0)
        {
            // Calculate distance from the first unhandled awarded star's challenge
            Vector3 pos = transform.localPosition;
            delta = Mathf.Abs(pos.x - controller.GetChallengeControlByID(info.unhandledAwardedStars[0]).transform.localPosition.x);
        }

        yield return new WaitForSeconds(0.25f + (0.001f * delta));

        if (finalFile)
        {
            LeanTween.scale(glowContainer, Vector3.one, 2f).setEase(LeanTweenType.easeOutBack);
            // Four shockwaves, sized 280 down to 220 and started 0.1 s apart.
            StartCoroutine(CreateShockwave(280, 0f));
            StartCoroutine(CreateShockwave(260, 0.1f));
            StartCoroutine(CreateShockwave(240, 0.2f));
            StartCoroutine(CreateShockwave(220, 0.3f));

            MasterAudio.PlaySoundAndForget(fileAppearSpecial, 0.4f);
        }

        GameObject go = Instantiate(controlType == ControlType.TalkNode ? talkReveal : fileReveal);
        {
            go.transform.SetParent(this.transform);
            go.transform.localPosition = Vector3.zero;

            if(rogueTalk)
            {
                // The tint needs an FXPSpawnBurst on the spawned prefab. It is checked only
                // against rogueTalk, whatever the node type.
                go.GetComponent<FXPSpawnBurst>().SetColour(rogueCol);
            }

            MasterAudio.PlaySoundAndForget(controlType == ControlType.TalkNode ? talkAppear : fileAppear);
        }

        // busyAnimating is cleared only after the scale animation finishes.
        yield return StartCoroutine(AnimateScale(animateAppear, 0.7f));

        busyAnimating = false;
    }

    IEnumerator CreateShockwave(float size, float delay)
    {
        yield return new WaitForSeconds(delay);

        GameObject go = Instantiate(UIChallengeShockwaveRef, transform.position, Quaternion.identity);

        go.transform.SetParent(this.transform);
        go.transform.localScale = Vector2.one;
        go.transform.localRotation = Quaternion.identity;

        go.GetComponent<UIChallengeShockwave>().StartShockwave(size, UIChallengeShockwave.Colour.FinalFile);
    }

    IEnumerator AnimateScale(AnimationCurve curve, float time)
    {
        RectTransform r = buttonContainer.GetComponent<RectTransform>();

        float start = Time.time;
        while(Time.time < start + time)
        {
            // Time is normalised to 0..1 and the curve value is used as a uniform scale. The final
            // assignment below snaps to exactly one, whatever the last frame or the curve's end
            // value.
            r.localScale = Vector3.one * curve.Evaluate((Time.time - start) / time);
            yield return null;
        }

        r.localScale = Vector3.one;
    }

    void SetUnusedColorCycler(ImageColourCycler cycler, bool enable)
    {
        if (cycler == null)
            return;

        if (enable)
        {
            cycler.enabled = true;
            // The phase comes from position: (x - 0.5y) / -5000, then % 1, which keeps the sign in
            // C#. For example, x=1000 and y=200 gives -0.18, so nodes at different places cycle
            // out of step.
            cycler.offset = ((transform.localPosition.x + (transform.localPosition.y * -0.5f)) / -5000) % 1;
            cycler.Reset();
        }
        else
        {
            cycler.enabled = false;
        }
    }
    
    public void DEBUGUnlock()
    {
        // Forces unlocked regardless of PlayerData, animating if the node was hidden.
        SetState(State.unlocked);
    }
}
