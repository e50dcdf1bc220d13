/*
 * Drives the racing HUD. On each new level it subscribes to the challenge manager's outro and
 * failure events, clears input blocking, and hides HUD groups according to the challenge's UI
 * config and race format. It then builds a leaderboard panel when the challenge has one. Hiding is
 * done through CanvasGroup alpha and the interactable flag, so the hidden groups stay active. On
 * unload it resets the controls, destroys the leaderboard content and hides the failure popup. The
 * public tutorial and popup methods let other code toggle hints, progress bars, input blocking and
 * the objective screen.
 */
using CUL.UI;
using UnityEngine;
using UnityEngine.UI;

public class RacingUIController : UIViewController {
	#region Controls
	public Pause pause;
	public Button restart;
	public Timings timings;
    public Gravity gravity;
	public TurnButton turnButtonLeft;
	public TurnButton turnButtonRight;
    public GameObject failedPopup;
	#endregion

	#region Children
	[Header("Child screen controllers")]
	public ObjectiveUIController objectiveUI;
	#endregion

    #region Tutorial
    [Header("Tutorial elements")]
    public GameObject tutorial_LeftPane;
    public GameObject tutorial_RightPane;
    public GameObject tutorial_LeftHint;
	public GameObject tutorial_RightHint;
	public GameObject tutorial_BrakeHint;
    public GameObject tutorial_ProgressL;
    public GameObject tutorial_ProgressR;
	public GameObject tutorial_ProgressBrake;
	public GameObject tutorial_QuitLevel;
	#endregion

	#region Misc
	[Header("Misc")]
	public Graphic inputBlocker;
    public FeedbackPulse objFailPulse;
	#endregion

	#region LBRTUI
	[Header("Leaderboard")]
    public GameObject Leaderboard;
    public GameObject LBContainer;
    public GameObject LBContentRef;
    /// <summary>
    /// Holds the instantiated leaderboard content. It stays null when no leaderboard was built, and
    /// RemoveLeaderboard uses that to skip cleanup.
    /// </summary>
    LBContentController lbContentController = null;
	#endregion

	/// <summary>
	/// Stores the sizeDelta of each tutorial progress bar, captured once in Start.
	/// </summary>
	Vector2 progressLSize = Vector2.zero;
	Vector2 progressRSize = Vector2.zero;
	Vector2 progressBrakeSize = Vector2.zero;

    /// <summary>
    /// Subscribes in Awake so the level handlers are registered before Start runs.
    /// </summary>
    void Awake() {
		SubscribeEvents();
    }

    void Start() {
		progressLSize = tutorial_ProgressL.GetComponent<RectTransform>().sizeDelta;
		progressRSize = tutorial_ProgressR.GetComponent<RectTransform>().sizeDelta;
		progressBrakeSize = tutorial_ProgressBrake.GetComponent<RectTransform>().sizeDelta;
    }

	/// <summary>
	/// Pairs with the subscription in Awake so the static RenderRigManager events stop calling into
	/// a destroyed controller.
	/// </summary>
	void OnDestroy() {
		UnsubscribeEvents();
	}
	
	void SubscribeEvents() {
		RenderRigManager.Event_RenderRigManager_NewLevel += OnNewLevel;
		RenderRigManager.Event_RenderRigManager_UnloadingLevel += OnExitingLevel;
		RenderRigManager.Event_RenderRigManager_RefreshUI += OnRefreshUI;
	}
	
	void UnsubscribeEvents() {
		RenderRigManager.Event_RenderRigManager_NewLevel -= OnNewLevel;
		RenderRigManager.Event_RenderRigManager_UnloadingLevel -= OnExitingLevel;
		RenderRigManager.Event_RenderRigManager_RefreshUI -= OnRefreshUI;
	}

	/// <summary>
	/// Releases both turn buttons when the view deactivates, so a held button stops sending input
	/// while the HUD is inactive.
	/// </summary>
	public override void ViewDidDeactivate() {
		turnButtonLeft.OnClick(false);
		turnButtonRight.OnClick(false);
	}

	/// <summary>
	/// Runs per new level. It adds the challenge subscriptions that OnLevelOutro removes, restores
	/// the HUD layout, builds the leaderboard and hides any leftover failure popup.
	/// </summary>
	void OnNewLevel() {
		ChallengeManager.instance.Event_ChallengeManager_ChallengeOutro += OnLevelOutro;
		ChallengeManager.instance.Event_ChallengeManager_PlayerFailed += OnPlayerFailed;

		ResetControls();
		HandleLeaderboard();

		failedPopup.SetActive(false);
	}

	/// <summary>
	/// On outro, stops listening for failures and hides every HUD group, including the leaderboard.
	/// </summary>
	void OnLevelOutro() {
		ChallengeManager.instance.Event_ChallengeManager_ChallengeOutro -= OnLevelOutro;
		ChallengeManager.instance.Event_ChallengeManager_PlayerFailed -= OnPlayerFailed;

		HideEverything(true);
	}

	/// <summary>
	/// Mirrors OnNewLevel's reset, but destroys the leaderboard content instead of building it.
	/// </summary>
	void OnExitingLevel() {
		ResetControls();
		RemoveLeaderboard();
		failedPopup.SetActive(false);
	}

	void OnRefreshUI() {
	}

	/// <summary>
	/// Shows the failure feedback only while the challenge is still NotYetPassed, so failures after
	/// passing show no popup.
	/// </summary>
	void OnPlayerFailed() {
        if (ChallengeManager.instance.successState == ChallengeManager.SuccessState.NotYetPassed) {
    		StartCoroutine(ShowFailedPopup());
			objFailPulse.Pulse();
        }
	}

    /// <summary>
    /// Uses realtime seconds, so the 0.75 s popup still closes when Time.timeScale is zero or
    /// slowed.
    /// </summary>
    System.Collections.IEnumerator ShowFailedPopup() {
        failedPopup.SetActive(true);
        yield return new WaitForSecondsRealtime(0.75f);
        failedPopup.SetActive(false);
    }

	void ResetControls() {
		SetIgnoreInput(false);
		UpdateCustomUIConfiguration();
	}

	/// <summary>
	/// Starts from a fully shown HUD with the tutorial hidden, then applies two independent passes:
	/// the challenge UI config, then the race format. Both passes only hide, so a group hidden by
	/// either one stays hidden. For example, NoTimeInfo combined with Cinematic hides pause,
	/// objective, restart and timings.
	/// </summary>
	void UpdateCustomUIConfiguration() {
		Tutorial_HideAll();
		HideEverything(false);

		if (ChallengeManager.instance) {
			// _UIConfig is an int compared against the enum's cast values. A config that is not
			// listed here leaves every group shown.
			switch (ChallengeManager.instance.challenge._UIConfig) {
                case (int)ChallengeProgression.Challenge._UIConfigEnum.NoPauseOrObjInfo:
                    HideCanvasGroup(pause, true);
                    // The objective UI is only faded here; its interactable flag is left as it
                    // was.
                    HideCanvasGroup(objectiveUI, true, false);
                    HideCanvasGroup(restart, true);
                    HideCanvasGroup(timings, true);
					break;
				case (int)ChallengeProgression.Challenge._UIConfigEnum.NoTimeInfo:
					HideCanvasGroup(restart, true);
					HideCanvasGroup(timings, true);
					break;
				case (int)ChallengeProgression.Challenge._UIConfigEnum.ResetOnly:
					HideCanvasGroup(restart, true);
					break;
			}
		}

		// ReachTheFinish hides only the timings, and Endurance hides nothing. Cinematic hides the
		// same four groups as NoPauseOrObjInfo. Other formats change nothing.
		switch (ChallengeManager.instance.raceFormat) {
			case ChallengeManager.RaceFormat.ReachTheFinish:
                HideCanvasGroup(timings, true);
                break;
			case ChallengeManager.RaceFormat.Endurance:
                break;
			case ChallengeManager.RaceFormat.Cinematic:
				HideCanvasGroup(pause, true);
				HideCanvasGroup(objectiveUI, true, false);
				HideCanvasGroup(restart, true);
				HideCanvasGroup(timings, true);
				break;
		}
	}

	/// <summary>
	/// With hide set to false this is the baseline that UpdateCustomUIConfiguration starts from.
	/// The objective UI keeps its interactable flag in both directions.
	/// </summary>
	void HideEverything(bool hide) {
		HideCanvasGroup(pause, hide);
		HideCanvasGroup(objectiveUI, hide, false);
		HideCanvasGroup(restart, hide);
		HideCanvasGroup(timings, hide);
		HideCanvasGroup(Leaderboard, hide);
	}

	/// <summary>
	/// Sets alpha to 0 or 1 and changes interactable only when affectInteractable is true. Raycast
	/// blocking is not touched.
	/// </summary>
	void HideCanvasGroup(CanvasGroup group, bool hide, bool affectInteractable = true) {
        group.alpha = hide ? 0f : 1f;

		if (affectInteractable) {
			group.interactable = !hide;
		}
	}

	/// <summary>
	/// Both overloads fetch the CanvasGroup from the target, which must carry one.
	/// </summary>
	void HideCanvasGroup(Component component, bool hide, bool affectInteractable = true) {
		HideCanvasGroup(component.GetComponent<CanvasGroup>(), hide, affectInteractable);
	}

	void HideCanvasGroup(GameObject target, bool hide, bool affectInteractable = true) {
		HideCanvasGroup(target.GetComponent<CanvasGroup>(), hide, affectInteractable);
	}

	void HandleLeaderboard() {
        // A negative _Leaderboard value means the challenge has no leaderboard.
        bool lbActive = (ChallengeManager.instance != null) && (ChallengeManager.instance.challenge._Leaderboard >= 0);
        Leaderboard.SetActive(lbActive);

        if (lbActive) {
            // Fresh content is instantiated for each level and destroyed again in
            // RemoveLeaderboard.
            GameObject newLBContent = Instantiate(LBContentRef);
            lbContentController = newLBContent.GetComponent<LBContentController>();
            lbContentController.Init(ChallengeManager.instance.challenge._Leaderboard, LBContentController.DisplayContext.RacingUI, 3);
            // SetParent keeps the world position by default, so the local position, scale and
            // rotation are reset afterwards to seat the content at the container's origin.
            newLBContent.transform.SetParent(LBContainer.transform);
            newLBContent.transform.localPosition = Vector3.zero;
            newLBContent.transform.localScale = Vector3.one;
            newLBContent.transform.localRotation = Quaternion.identity;
        }
	}

	/// <summary>
	/// Returns early when no content was built, which lets this run on every unload.
	/// </summary>
	void RemoveLeaderboard() {
        if (lbContentController == null) {
            return;
        }

        Leaderboard.SetActive(false);
        Destroy(lbContentController.gameObject);
        lbContentController = null;
	}

    /// <summary>
    /// Pause and restart requests are dropped while this view is not active.
    /// </summary>
    public void RequestPause() {
        if (IsActive) {
            ChallengeManager.instance.RacingUI_PauseCallback();
        }
    }

    public void RequestRestart() {
        if (IsActive) {
            ChallengeManager.instance.RacingUI_RestartCallback();
        }
    }

    #region Tutorial Functions

	/// <summary>
	/// Hides the panes and hints, but not the progress bars or the quit-level indicator.
	/// </summary>
	public void Tutorial_HideAll() {
		tutorial_LeftPane.SetActive(false);
		tutorial_RightPane.SetActive(false);
		tutorial_LeftHint.SetActive(false);
		tutorial_RightHint.SetActive(false);
		tutorial_BrakeHint.SetActive(false);       
	}

    public void Tutorial_ShowTurnLeft(bool show) {
		tutorial_LeftPane.SetActive(show);
        tutorial_LeftHint.SetActive(show);
		tutorial_BrakeHint.SetActive(false);
    }

    public void Tutorial_TurnLeftHighlight(bool highlight) {
        // GetComponentsInChildren without includeInactive finds only highlights on active objects.
        FeedbackHighlight[] items = tutorial_LeftPane.GetComponentsInChildren<FeedbackHighlight>();
        foreach (FeedbackHighlight item in items) {
            item.Highlight(highlight);
        }
    }

    public void Tutorial_ShowTurnRight(bool show) {
        tutorial_RightPane.SetActive(show);
        tutorial_RightHint.SetActive(show);
		tutorial_BrakeHint.SetActive(false);
    }

    public void Tutorial_TurnRightHighlight(bool highlight) {
        FeedbackHighlight[] items = tutorial_RightPane.GetComponentsInChildren<FeedbackHighlight>();
        foreach (FeedbackHighlight item in items) {
            item.Highlight(highlight);
        }
    }

    /// <summary>
    /// Brake mode shows both panes with the brake hint, and hides the side hints and the left and
    /// right progress bars.
    /// </summary>
    public void Tutorial_ShowBrake(bool show) {
		tutorial_LeftPane.SetActive(show);
		tutorial_RightPane.SetActive(show);
		tutorial_ProgressL.SetActive(false);
		tutorial_ProgressR.SetActive(false);
        tutorial_BrakeHint.SetActive(show);
		tutorial_LeftHint.SetActive(false);
		tutorial_RightHint.SetActive(false);
    }

	/// <summary>
	/// Highlights both turn panes together with the brake hint.
	/// </summary>
	public void Tutorial_BrakeHighlight(bool highlight) {
        Tutorial_TurnLeftHighlight(highlight);
        Tutorial_TurnRightHighlight(highlight);

		FeedbackHighlight[] items = tutorial_BrakeHint.GetComponentsInChildren<FeedbackHighlight>();
		foreach (FeedbackHighlight item in items) {
			item.Highlight(highlight);
		}		
	}

    public void Tutorial_SetProgressL(float x) {
		// x is the horizontal scale about the bar's pivot; 0.5 draws the bar at half width.
		tutorial_ProgressL.GetComponent<RectTransform>().transform.localScale = new Vector2(x, 1.0f);
    }

	public void Tutorial_SetProgressR(float x) {
		tutorial_ProgressR.GetComponent<RectTransform>().transform.localScale = new Vector2(x, 1.0f);
	}

	public void Tutorial_SetProgressBrake(float x) {
		tutorial_ProgressBrake.GetComponent<RectTransform>().transform.localScale = new Vector2(x, 1.0f);
	}

    public void Tutorial_QuitLevel(bool show) {
        tutorial_QuitLevel.GetComponent<ImageFadeInOut>().Fade(show);
    }

	#endregion

	#region Popup Functions
    /// <summary>
    /// Input blocking is controlled only by enabling or disabling the blocker graphic.
    /// </summary>
    public void SetIgnoreInput(bool ignoreInput) {
        inputBlocker.enabled = ignoreInput;
    }

    /// <summary>
    /// Showing the objective screen blocks HUD input, and hiding it unblocks input. The context c
    /// is passed only to Show.
    /// </summary>
    public void ShowObjectiveScreen(bool show, ObjectiveUIController.DisplayContext c = ObjectiveUIController.DisplayContext.None) {
		if (show) {
            SetIgnoreInput(true);
            objectiveUI.Show(c);
        }
        else {
            SetIgnoreInput(false);
            objectiveUI.Hide();
        }
    }
    #endregion
}
