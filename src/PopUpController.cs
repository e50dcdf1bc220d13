/*
 * Fills and animates a popup for one challenge in a galaxy menu. Init stores the challenge index,
 * the owning GalaxyUIController and the ChallengeControl, then Refresh uses the challenge row, the
 * player's record and the story chapter to set the level panel and, when the row has a
 * leaderboard, build a leaderboard entry. The button callbacks hand work to the controller, to the
 * game services, or to a hack coroutine that plays cutscenes and a quiz and then refreshes again.
 * Start turns input off and AnimateIn turns it back on after the scale-in tween. TransitionOut
 * turns input off before it shrinks and destroys the object.
 */
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Serialization;

public class PopUpController : MonoBehaviour
{
    /// <summary>
    /// Stays -1 until Init runs. leaderboardID and Refresh index the challenge rows with it, so
    /// neither may run before Init.
    /// </summary>
    private int id = -1;

    /// <summary>
    /// Set it only through the interactable property, so the CanvasGroup stays in step with it.
    /// </summary>
    private bool _interactable = true;
    [Header("Panels")]
    public RectTransform levelPanel;
    public RectTransform leaderboardPanel;

    [Header("--Level Panel--")]
    [Header("Level Name")]
    public TextMeshProUGUI levelName;
    public Color starCollected;
    public Color starUncollected;
    public RectTransform star1;
    public RectTransform star2;
    public RectTransform star3;
    [Header("Stars")]
    public Sprite[] starSprites = new Sprite[2];

    [Header("Challenge Info")]
    public RectTransform format;
    public RectTransform best;
    public GameObject bestLabel;

    [Header("Action Button")]
    public Button actionButton;

    [Header("Hack Button")]
    public Button hackButton;
    [Tooltip("This list of interface elements is deactivated unless its a hack level")]
    public List<GameObject> hackElements;

    [Header("Secret Button")]
    public Button secretButton;
    public FeedbackPulse secretButtonFeedback;

    [Header("Quarantine Interface Elements")]
    [FormerlySerializedAs("conflictElements")]
    [Tooltip("This list of interface elements is deactivated unless its a Quarantine level")]
    public List<GameObject> quarantineElements;
    [FormerlySerializedAs("conflictHideElements")]
    [Tooltip("This list of interface elements IS HIDDEN when its a Quarantine level")]
    public List<GameObject> quarantineHideElements;

    [Space(20)]
    public GameObject successFeedback;

	[Header("--Leaderboard Panel--")]
	public GameObject LBContainer;
	public GameObject LBContentRef;

    [Space(20)]
    // Interface Sounds
    [Header("Sounds")]
    [SoundGroup]
    public string upSound;

    [SoundGroup]
    public string downSound;

    private GalaxyUIController controller;
    private ChallengeControl challengeControl;
	private LBContentController lbContentController;

    private bool isLeaderboard = false;
    private bool isQuarantine = false;
    
    /// <summary>
    /// A negative value means the challenge has no leaderboard. Refresh and RefreshLeaderboardPanel
    /// both rely on the &gt;= 0 test.
    /// </summary>
    public int leaderboardID
    {
        get { return GameManager.instance.challenges.Rows[id]._Leaderboard; }
    }

    private bool interactable
    {
        get { return _interactable; }
        // Sets both CanvasGroup flags, so clicks are neither handled nor passed through to UI
        // behind the popup. A CanvasGroup must be on this same object.
        set
        {
            _interactable = value;
            GetComponent<CanvasGroup>().interactable = _interactable;
            GetComponent<CanvasGroup>().blocksRaycasts = _interactable;
        }
    }

    private int secretButtonCount = 0;
    /// <summary>
    /// The secret button unlocks the action button on the fifth press.
    /// </summary>
    private int secretButtonTarget = 5;

    void Start()
    {
        // Input stays off until AnimateIn finishes its tween.
        interactable = false;
    }

    /// <summary>
    /// Refresh runs right away, so every serialized reference must already be assigned when this is
    /// called.
    /// </summary>
    public void Init(int id, GalaxyUIController c, ChallengeControl challengeControl)
    {
        this.id = id;
        controller = c;
        this.challengeControl = challengeControl;

        Refresh();
    }

    void Refresh()
    {
        isLeaderboard = leaderboardID >= 0;

        var chapter = StoryManager.instance.GetChapterOfChallengeID(id);
        // Both the Quarantine and SystemFailure chapters count as quarantine. In that state the
        // format and best time are masked and the quarantine element lists are used.
        isQuarantine = chapter == StoryManager.Chapter.Quarantine || chapter == StoryManager.Chapter.SystemFailure;

        RefreshLevelPanel();
        RefreshLeaderboardPanel();
    }

    private void RefreshLevelPanel()
    {
        var record = PlayerData.instance.GetChallengeDataRecord(id);
        var challengeRow = GameManager.instance.challenges.Rows[id];
        // Any completionState above zero counts as played, and that can lock the action button
        // later.
        bool played = record.completionState > 0;

        #region Level Name
        levelName.text = GameManager.GetString(GameManager.instance.challenges.rowNames[id], false);
        #endregion

        #region Star Display
        RectTransform[] starDisplays = new RectTransform[3] { star1, star2, star3 };
        // For example, with starsAvailable 2 and starsAwarded 1, star1 shows as collected, star2
        // as uncollected, and star3 is hidden.
        for (int i = 0; i < 3; i++)
        {
            if (i < record.starsAvailable)
            {
                starDisplays[i].gameObject.SetActive(true);
                if (i < record.starsAwarded)
                {
                    starDisplays[i].GetComponent<Image>().sprite = starSprites[1];
                    starDisplays[i].GetComponent<Image>().color = starCollected;
                }
                else
                {
                    starDisplays[i].GetComponent<Image>().sprite = starSprites[0];
                    starDisplays[i].GetComponent<Image>().color = starUncollected;

                }
            }
            else
            {
                starDisplays[i].gameObject.SetActive(false);
            }
        }
        #endregion

        #region Format and Best Time
        TextMeshProUGUI formatText = format.GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI bestText = best.GetComponent<TextMeshProUGUI>();

        if (!isQuarantine)
        {
            var formatString = string.Empty;
            // Each race format maps to a localization key, and GetString then resolves that key.
            switch ((ChallengeManager.RaceFormat)challengeRow._RaceFormat)
            {
                case ChallengeManager.RaceFormat.UnlimitedLaps: formatString = "ObjTitle_UnlimitedLaps"; break;

                case ChallengeManager.RaceFormat.TimeTrial: formatString = "ObjTitle_TimeTrial"; break;
                case ChallengeManager.RaceFormat.XLapsUnderY: formatString = "ObjTitle_XLapsUnderY"; break;
                case ChallengeManager.RaceFormat.Tutorial: formatString = "ObjTitle_Tutorial"; break;
                case ChallengeManager.RaceFormat.TimeLimit: formatString = "ObjTitle_TimeLimit"; break;
                case ChallengeManager.RaceFormat.ReachTheFinish: formatString = "ObjTitle_ReachTheFinish"; break;
                case ChallengeManager.RaceFormat.Endurance: formatString = "ObjTitle_Endurance"; break;
                case ChallengeManager.RaceFormat.XLaps: formatString = "ObjTitle_XLaps"; break;
                case ChallengeManager.RaceFormat.GhostRace: formatString = "ObjTitle_GhostRace"; break;
                case ChallengeManager.RaceFormat.Cinematic: formatString = "ObjTitle_Cinematic"; break;
            }
            formatText.text = GameManager.GetString(formatString, true);
            
            bestText.text = GameManager.FormatTime(record.bestTime);

            // A best time of 0 means no time has been recorded, so the text is drawn white at 25%
            // alpha. Nothing here sets the color back.
            if (record.bestTime == 0)
            {
                bestText.color = Color.white.OverrideAlpha(0.25f);
            }
            // The !isQuarantine test always holds inside this branch.
            if ((ChallengeManager.RaceFormat)challengeRow._RaceFormat == ChallengeManager.RaceFormat.Cinematic && !isQuarantine)
            {
                // Hide the best time line for Cinematic levels ONLY
                best.gameObject.SetActive(false);
                bestLabel.SetActive(false);
            }
        }
        else
        {
            // These fixed placeholder strings take the place of the format and time in quarantine
            // chapters.
            formatText.text = "XXXXXXXXXX";
            bestText.text = "XXX:XXX";
        }
        #endregion

        #region Quarantine Elements, hide interface elements that would conflict with the quarantine text, show elements with their replacements
        // In quarantine, quarantineHideElements are switched off. Outside quarantine,
        // quarantineElements are switched off instead. Neither list is switched on here, so both
        // keep their scene state in the other case.
        if (isQuarantine)
        {
            foreach (var go in quarantineHideElements)
            {
                if (go != null)
                {
                    go.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            foreach (var go in quarantineElements)
            {
                if (go != null)
                {
                    go.gameObject.SetActive(false);
                }
            }
        }
        #endregion

        #region Hack Mode
        int rogueMode = GameManager.instance.challenges.Rows[id]._RogueMode;
        bool isHack = rogueMode > 0;
        bool isHackAvailable = true;

        foreach (var go in hackElements)
        {
            if (go != null)
            {
                go.SetActive(isHack);
            }
        }
        if (isHack)
        {
            // For example, a _RogueMode of 1 reads quizCompletion bit 4.
            var index = rogueMode + 3;  // + 3 because we skip the 3 SBD's.  
            var storyInfo = StoryManager.instance.GetStoryInfo();
            // If the index is out of range, an error is logged and isHackAvailable stays true, so
            // the hack button is disabled and the action button is not blocked.
            if (index < storyInfo.quizCompletion.Count)
            {
                isHackAvailable = storyInfo.quizCompletion.Get(index);
            }
            else
            {
                Debug.LogError("Rogue hack index is too large.");
            }
            // The hack button can only be pressed while the quiz bit is unset. Once the bit is
            // set, the button is disabled and shows the disabled text.
            hackButton.interactable = !isHackAvailable;
            TextMeshProUGUI hackButtonText = hackButton.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            string hackText = hackButton.interactable ? "GalaxyUI_HackButton" : "GalaxyUI_HackButtonDisabled";
            hackButtonText.text = GameManager.GetString(hackText, true);
        }
        #endregion

        #region normal & Secret button

        // A played challenge locks the action button unless ChallengeControl marks it as
        // replayable.
        bool lockedOut = played && !challengeControl.replayable;
        bool actionAvailable = !lockedOut;
        if (isHack)
        {
            // A hack level also needs its quiz bit set before the action button is enabled.
            actionAvailable = isHackAvailable && actionAvailable;
        }
        actionButton.interactable = actionAvailable;
        TextMeshProUGUI actionButtonText = actionButton.transform.Find("Text").GetComponent<TextMeshProUGUI>();
        string actionText = actionAvailable ? "GalaxyUI_ActionButton" : "GalaxyUI_ActionButtonDisabled";
        actionButtonText.text = GameManager.GetString(actionText, true);

        // The secret button appears whenever the action button is unavailable and replay is off.
        // That includes unfinished hack levels, not only levels that were already played.
        bool showSecretButton = !actionAvailable && !challengeControl.replayable;
        if (showSecretButton)
        {
            secretButton.gameObject.SetActive(true);
        }
        else
        {
            secretButton.gameObject.SetActive(false);
        }
        #endregion
    }

    // for unlocking locked levels
    public void SecretButtonCallback()
    {
        // Every press gives a pulse. The count is never reset, so after a later Refresh locks the
        // level again, the next press unlocks it at once.
        secretButtonCount++;
        secretButtonFeedback.Pulse();

        if (secretButtonCount >= secretButtonTarget)
        {
            secretButton.gameObject.SetActive(false);
            // This skips the played and hack checks and enables the action button directly, until
            // the next Refresh.
            actionButton.interactable = true;
            TextMeshProUGUI actionButtonText = actionButton.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            actionButtonText.text = GameManager.GetString("GalaxyUI_ActionButton", true);
            MasterAudio.PlaySoundAndForget("LockUnlock");
        }
    }

    private void RefreshLeaderboardPanel()
    {
        if (isLeaderboard)
        {
            // The earlier entry is destroyed first, so a repeated Refresh does not stack several
            // leaderboard entries in the container.
            if (lbContentController) Destroy(lbContentController.gameObject);
			var LBContent = GameObject.Instantiate(LBContentRef);
            lbContentController = LBContent.GetComponent<LBContentController>();
            lbContentController.Init(leaderboardID, LBContentController.DisplayContext.GalaxyUI, 8);

			// reset transform after adding to parent
			LBContent.transform.SetParent(LBContainer.transform);
			// SetParent keeps the world pose by default, so the local values are reset to place
			// the entry at the container's origin, unscaled and unrotated.
			LBContent.transform.localPosition = Vector3.zero;
			LBContent.transform.localScale = Vector3.one;
			LBContent.transform.localRotation = Quaternion.identity;
        }
        else
        {
            // The panel is hidden here, and this method never shows it again.
            leaderboardPanel.gameObject.SetActive(false);
        }
    }

    public void ActionButtonCallback()
    {
        // No action is taken without a controller or while the controller is not active. The same
        // check guards the hack and social buttons.
        if (controller && controller.IsActive)
        {
            controller.PopupActionButtonCallback(id);
        }
    }

    public void HackButtonCallback()
    {
        if (controller && controller.IsActive)
        {
            StartCoroutine(StartHack());
        }
    }

    public void SocialButtonCallback()
    {
        if (controller && controller.IsActive)
        {
            // If no service is connected, this only starts a connection attempt. The player has to
            // press the button again to see the leaderboard.
            if (GameServicesManager.instance)
            {
                if (GameServicesManager.instance.IsServiceConnected)
                {
                    // show leaderboard
                    GameServicesManager.instance.ShowLeaderboardUI(leaderboardID);
                }
                else
                {
                    // connect to service
                    GameServicesManager.instance.AttemptConnection();
                }
            }
        }
    }

    IEnumerator StartHack()
    {
        // This uses the same offset as RefreshLevelPanel, so mode matches the quizCompletion bit
        // that was read there.
        int newMode = GameManager.instance.challenges.Rows[id]._RogueMode + 3;
        BinaryUIController.Mode mode;         // + 3 because we skip the 3 SBD's.        
        if (System.Enum.IsDefined(typeof(BinaryUIController.Mode), newMode))
        {
            mode = (BinaryUIController.Mode)newMode;
        }
        else
        {
            // An undefined mode ends the coroutine before input is blocked, so the popup stays
            // usable.
            Debug.LogError("no definition in the BinaryUI to handle this Mode.");
            yield break;
        }
        {
            // Both the popup and the galaxy controller stop taking input while the cutscenes and
            // quiz run.
            interactable = false;
            controller.BlockInput(true);

            yield return new WaitForSeconds(0.25f);
            yield return StartCoroutine(CutsceneManager.instance.ForceCutscene("RogueHackIntro"));

            yield return StartCoroutine(controller.DisplayQuiz(mode));
            yield return new WaitForSeconds(0.25f);

            // The refresh reruns the whole setup, so the hack and action button states reflect the
            // quiz result read just below.
            Refresh();
            // The same bit RefreshLevelPanel read decides the outro, so the success pulse and
            // cutscene play only when the quiz was completed.
            if (StoryManager.instance.GetStoryInfo().quizCompletion.Get((int)mode))
            {
                successFeedback.GetComponent<FeedbackPulse>().Pulse();
                yield return new WaitForSeconds(0.5f);
                yield return StartCoroutine(CutsceneManager.instance.ForceCutscene("RogueHackOutro"));
            }

            // Input comes back whether or not the quiz was completed.
            interactable = true;
            controller.BlockInput(false);
        }
    }

    #region Push In and Push Out

    /// <summary>
    /// The handle is kept so AnimateOut can stop a scale-in that is still running.
    /// </summary>
    Coroutine animateIn;

    public void TransitionIn()
    {
        animateIn = StartCoroutine(AnimateIn());
    }

    private IEnumerator AnimateIn()
    {
        // The scale set in the editor is saved before the scale is set to zero. After a 0.05 s
        // delay the tween grows back to it over 0.15 s with an overshoot ease.
        Vector3 scale = transform.localScale;
        transform.localScale = Vector2.zero;
        MasterAudio.PlaySound3DAtTransformAndForget(upSound, transform);
        yield return new WaitForSeconds(0.05f);

        int tweenId = LeanTween.scale(GetComponent<RectTransform>(), scale, 0.15f).setEase(LeanTweenType.easeOutBack).id;

        yield return StartCoroutine(Extensions.WaitForLeanTween(tweenId));
        interactable = true;
    }

    public void TransitionOut(bool immediate = false)
    {
        // Input goes off first, so clicks during the shrink are ignored. With immediate set, the
        // object is destroyed at once, with no sound or tween.
        interactable = false;

        if (!immediate)
        {
            StartCoroutine(AnimateOut());
        }
        else
        {
            DestroyThis();
        }
    }

    private IEnumerator AnimateOut()
    {
        // An unfinished AnimateIn and any running tween on this object are stopped first, so
        // neither can fight the shrink or turn input back on.
        if (animateIn != null) StopCoroutine(animateIn);
        LeanTween.cancel(gameObject);
        MasterAudio.PlaySound3DAtTransformAndForget(downSound, transform);

        // The shrink takes 0.15 s, and the object is destroyed only after the tween reports that
        // it has finished.
        int tweenId = LeanTween.scale(GetComponent<RectTransform>(), Vector2.zero, 0.15f).setEase(LeanTweenType.easeOutCubic).id;

        yield return StartCoroutine(Extensions.WaitForLeanTween(tweenId));
        
        DestroyThis();
    }

    private void DestroyThis()
    {
        Destroy(gameObject);
    }
    #endregion
}
