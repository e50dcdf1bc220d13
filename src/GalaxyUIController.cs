/*
 * Runs the galaxy map screen, where challenge and misc controls register themselves into the two
 * collections that every refresh, resize and popup step iterates. Activation first runs a one-time
 * setup that sizes the scroll content and pans to the unlock line, then the arrival sequence. The
 * arrival sequence holds logicReady false while it plays cutscene cues, animates the unlock line
 * for a newly awarded star, refreshes all controls from player data and regrows the scroll
 * content. Input callbacks do nothing unless the view is active and screenReady, which also needs
 * the unlock line ready and no quiz holding focus.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TMPro;

using CUL.UI;

public class GalaxyUIController : UIViewController
{
	public delegate void Broadcast ();
	
	public event Broadcast Event_GalaxyUI_Activating;
	public event Broadcast Event_GalaxyUI_Deactivating;
	public static event Broadcast Event_GalaxyUI_CutsceneStarted;
	public static event Broadcast Event_GalaxyUI_CutsceneFinished;
	
	/// <summary>
	/// The setter is empty, so assigning to this has no effect; readiness is derived only from the
	/// three flags.
	/// </summary>
	bool screenReady
	{
		get { return (unlockLineReady && logicReady && screenHasFocus); }
		set {}
	}
	bool unlockLineReady { get { return (unlockLine.ready); } }
	
	public GameObject challengeControlRef;
	public GameObject miscControlRef;
	public GameObject unlockLineRef;
	UnlockLine unlockLine;
	
	public GameObject scrollContentRef;
	public ImageFadeInOut screenBusy;
	
	public GameObject popupPos;
	public GameObject filePopupPos;
	
	public GameObject backButton;
	
	[HideInInspector]
	public CameraController cam;
	
	/// <summary>
	/// Makes InitScreen do its sizing and initial pan only once for the lifetime of this component.
	/// </summary>
	bool hasInit = false;
	
	/// <summary>
	/// Keyed by challengeID; RegisterChallengeControl uses Dictionary.Add, which throws if two
	/// controls share an ID.
	/// </summary>
	public Dictionary<int, ChallengeControl> challengeControls = new Dictionary<int, ChallengeControl>();
	public List<MiscControl> miscControls = new List<MiscControl>();
	
	/// <summary>
	/// False while HandlePlayerArrival runs, which keeps screenReady false so input callbacks are
	/// ignored and the busy overlay shows.
	/// </summary>
	bool logicReady = true;
	bool screenHasFocus = true;

	void Awake ()
	{
		if (challengeControlRef == null)
		{
			Debug.Log("WARNING: ChallengeControlRef not set!");
		}
		
		if (unlockLineRef == null)
		{
			Debug.Log("WARNING: unlockLineRef not set!");
		}

		cam = GetComponent<CameraController>();

		unlockLine = unlockLineRef.GetComponent<UnlockLine>();
		unlockLine.controller = this;
	}

	void OnDisable ()
	{
		// Popups are closed without animation because the object is being disabled.
		CloseAllPopups(true);
	}

	public override void ViewDidActivate ()
	{
		// The activation sequence is started before Event_GalaxyUI_Activating subscribers are
		// notified.
		StartCoroutine(ViewActivate());

		if (Event_GalaxyUI_Activating != null)
		{
			Event_GalaxyUI_Activating();
		}
	}

	IEnumerator ViewActivate ()
	{
		yield return StartCoroutine(InitScreen());
		yield return StartCoroutine(HandlePlayerArrival());
	}

	public override void ViewWillDeactivate ()
	{
		if (Event_GalaxyUI_Deactivating != null)
		{
			Event_GalaxyUI_Deactivating();
		}
	}

	IEnumerator InitScreen ()
	{
		if (hasInit)
		{
			yield break;
		}

		yield return StartCoroutine(ResizeScrollContent(true));

		yield return StartCoroutine(cam.PanTo(unlockLine.gameObject, true, true, true));

		hasInit = true;
	}

	IEnumerator HandlePlayerArrival ()
	{
		if (!logicReady)
		{
			Debug.LogWarning("Overlapping delays detected! this could be bad.");
		}

		logicReady = false;

		if (Event_GalaxyUI_CutsceneStarted != null)
		{
			Event_GalaxyUI_CutsceneStarted();
		}

		// The back button appears only once challenge 1 is no longer Incomplete.
		backButton.SetActive(PlayerData.instance.GetChallengeDataRecord(1).completionState != PlayerData.ChallengeDataRecord.CompletionState.Incomplete);

		yield return new WaitForSeconds(0.6f);

		PlayerData.UnlockLineInfo unlockInfo = PlayerData.instance.GetUnlockLineInfo();

		if (unlockInfo.unhandledAwardedStars.Count > 0)
		{
			// Always get rid of duplicates after an attempt...
			List<int> completedIds = unlockInfo.unhandledAwardedStars.Distinct().ToList();

			if (completedIds.Count > 1)
			{
				Debug.LogWarning("There shouldn't be multiple different challenges completed at once.");
			}

			// assume the first one and handle it
			ChallengeControl completedChallenge = GetChallengeControlByID(completedIds[0]);
			// A missing control or challenge ID 0 skips the completion cutscene and unlock line
			// animation.
			if (completedChallenge != null && completedChallenge.challengeID != 0)
			{
				yield return StartCoroutine(CutsceneManager.instance.OnCutsceneCue(CutsceneManager.CutsceneCue.GalaxyUI_OnReturn, completedChallenge.challengeID));

				completedChallenge.UpdateFromPlayerData(false);

				yield return new WaitForSeconds(0.25f);

				yield return StartCoroutine(unlockLine.Animate());
				yield return StartCoroutine(CutsceneManager.instance.OnCutsceneCue(CutsceneManager.CutsceneCue.GalaxyUI_OnCompleted, completedChallenge.challengeID));

				yield return StartCoroutine(RefreshChallenges());
				yield return StartCoroutine(RefreshFileAndTalkNodes());

				// Not awaited, so the scroll content grows while the camera pans to the refreshed
				// challenges.
				StartCoroutine(ResizeScrollContent());

				yield return StartCoroutine(PanToRefreshedChallenges(completedChallenge.challengeID));
			}
		}

		// Runs whether or not a completed challenge was handled above.
		yield return StartCoroutine(unlockLine.Refresh());

		// Once the story chapter is 6 or higher, file 15 is marked collected if it is not already.
		if ((int)StoryManager.instance.GetStoryInfo().chapter >= 6 && PlayerData.instance.GetFileCollected(15) == false)
		{
			PlayerData.instance.SetFileCollected(15);
		}

		yield return StartCoroutine(RefreshChallenges());
		yield return StartCoroutine(RefreshFileAndTalkNodes());

		yield return StartCoroutine(CutsceneManager.instance.OnCutsceneCue(CutsceneManager.CutsceneCue.GalaxyUI_BeforePlayerControl, -1));

		StartCoroutine(ResizeScrollContent());

		if (Event_GalaxyUI_CutsceneFinished != null)
		{
			Event_GalaxyUI_CutsceneFinished();
		}

		// Re-enables input by letting screenReady become true again.
		logicReady = true;
	}

	IEnumerator RefreshChallenges ()
	{
		foreach (KeyValuePair<int, ChallengeControl> pair in challengeControls)
		{
			pair.Value.UpdateFromPlayerData(false);
		}

		yield break;
	}

	IEnumerator RefreshFileAndTalkNodes ()
	{
		foreach (MiscControl control in miscControls)
		{
			control.UpdateFromPlayerData(false);
		}

		yield break;
	}

	/// <summary>
	/// Pans to the rightmost control still animating after a refresh, offset left by a fifth of the
	/// canvas width (384 units on a 1920-wide canvas). It then waits until none of them is
	/// animating, plays the refresh cue for id and pans back. Returns at once if nothing is
	/// animating.
	/// </summary>
	IEnumerator PanToRefreshedChallenges (int id)
	{
		List<ChallengeControl> animatingControls = new List<ChallengeControl>();

		foreach (ChallengeControl c in challengeControls.Values)
		{
			if (c.busyAnimating)
			{
				animatingControls.Add(c);
			}
		}

		if (animatingControls.Count == 0)
		{
			yield break;
		}

		// Starts from the first animating control and keeps whichever has the largest local x.
		Vector2 pos = animatingControls[0].GetComponent<RectTransform>().localPosition;

		foreach (ChallengeControl c in animatingControls)
		{
			RectTransform t = c.GetComponent<RectTransform>();

			if (t.localPosition.x > pos.x)
			{
				pos = t.localPosition;
			}
		}

		float screenWidth = RenderRigManager.instance.GetUICanvasRoot().rect.width;

		pos -= new Vector2(screenWidth * 0.2f, 0f);

		yield return StartCoroutine(cam.CutscenePanTo(pos));

		bool wait = true;

		// Checks once per frame; the loop yields at least one frame even when every control has
		// already finished.
		while (wait)
		{
			wait = false;

			foreach (ChallengeControl c in animatingControls)
			{
				if (c.busyAnimating)
				{
					wait = true;
				}
			}

			yield return null;
		}

		yield return StartCoroutine(CutsceneManager.instance.OnCutsceneCue(CutsceneManager.CutsceneCue.GalaxyUI_OnRefreshChallenges, id));

		yield return StartCoroutine(cam.CutscenePanBack());

		yield return new WaitForSeconds(0.25f);
	}

	/// <summary>
	/// Waits until at least one challenge has registered, then sets the content width. Width is the
	/// smaller of the furthest unlocked x plus 400 and the furthest x of any challenge plus 250.
	/// That is capped at the unlock line x plus 800 and raised to at least the canvas width. Unless
	/// immediate, it eases 10% of the gap per frame until within 15 units, then snaps.
	/// </summary>
	IEnumerator ResizeScrollContent (bool immediate = false)
	{
		while (challengeControls.Count == 0)
		{
			yield return null;
		}

		RectTransform r = scrollContentRef.GetComponent<RectTransform>();

		float maxChallengePosX = 0f;
		float maxUnlockedChallengePosX = 0f;

		foreach (KeyValuePair<int, ChallengeControl> pair in challengeControls)
		{
			maxChallengePosX = Mathf.Max(maxChallengePosX, pair.Value.transform.localPosition.x);

			// Relies on enum order: every state above locked counts as unlocked.
			if (pair.Value.buttonState > ChallengeControl.ButtonStateEnum.locked)
			{
				maxUnlockedChallengePosX = Mathf.Max(maxUnlockedChallengePosX, pair.Value.transform.localPosition.x);
			}
		}

		// Example: furthest unlocked x 1000, furthest x 3000, unlock line x 900, canvas 1920 gives
		// min(1400, 3250) = 1400, min(1400, 1700) = 1400, then max(1400, 1920) = 1920.
		float newSize = Mathf.Min(maxUnlockedChallengePosX + 400f, maxChallengePosX + 250f);

		float unlockLinePos = unlockLine.transform.localPosition.x + 800f;

		newSize = Mathf.Min(newSize, unlockLinePos);

		float screenWidth = RenderRigManager.instance.GetUICanvasRoot().rect.width;

		newSize = Mathf.Max(newSize, screenWidth);

		Vector2 sizeDelta = r.sizeDelta;

		if (!immediate)
		{

			while (Mathf.Abs(newSize - r.sizeDelta.x) > 15f)
			{
				sizeDelta.x = Mathf.Lerp(r.sizeDelta.x, newSize, 0.1f);

				r.sizeDelta = sizeDelta;

				yield return null;
			}
		}

		sizeDelta.x = newSize;
		r.sizeDelta = sizeDelta;
	}

	IEnumerator PlayerRequestedChallenge (int id)
	{
		yield return StartCoroutine(CutsceneManager.instance.OnCutsceneCue(CutsceneManager.CutsceneCue.GalaxyUI_OnEnter, id));

		GameManager.instance.RequestLoadChallenge(id);
	}

	/// <summary>
	/// Returns null when nothing has registered yet (with a log message) or when the id is unknown.
	/// </summary>
	public ChallengeControl GetChallengeControlByID (int id)
	{
		if (challengeControls.Count == 0)
		{
			Debug.Log("ChallengeControlList is empty and probably being accessed too early.");
			return null;
		}

		ChallengeControl control;

		if (challengeControls.TryGetValue(id, out control))
		{
			return control;
		}

		return null;
	}

	public void RegisterChallengeControl (ChallengeControl c)
	{
		challengeControls.Add(c.challengeID, c);
	}

	public void RegisterMiscControl (MiscControl c)
	{
		miscControls.Add(c);
	}
	
	void Update ()
	{
		screenBusy.Fade(!screenReady);

		// While the unlock line is not ready, every challenge control repositions itself each
		// frame.
		if (!unlockLineReady)
		{
			UpdateControlPositions();
		}

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (screenReady)
			{
				// Escape goes through the back button's onClick, so it behaves like a click on
				// that button.
				backButton.GetComponent<Button>().onClick.Invoke();
			}
		}
	}

	void UpdateControlPositions ()
	{
		foreach (ChallengeControl c in challengeControls.Values)
		{
			c.UpdatePosition();
		}
	}

	public void ChallengeControlCallback (ChallengeControl control)
	{
		if (!IsActive || !screenReady)
		{
			return;
		}

		StartCoroutine(DisplayPopup(control.challengeID));
	}

	/// <summary>
	/// Closes every other challenge popup and all file popups first. The camera pan is started
	/// without waiting, so it overlaps the selection cue. The popup opens only after that cue, and
	/// one frame passes before the popup cue.
	/// </summary>
	IEnumerator DisplayPopup (int id)
	{
		ChallengeControl control = GetChallengeControlByID(id);

		foreach (ChallengeControl c in challengeControls.Values)
		{
			if (c != control)
			{
				c.ClosePopup();
			}
		}

		CloseFilePopups();

		StartCoroutine(cam.PanTo(control.gameObject, true, true, false));

		yield return StartCoroutine(CutsceneManager.instance.OnCutsceneCue(CutsceneManager.CutsceneCue.GalaxyUI_OnSelection, id));

		control.OpenPopup();

		yield return null;

		yield return StartCoroutine(CutsceneManager.instance.OnCutsceneCue(CutsceneManager.CutsceneCue.GalaxyUI_OnPopup, id));
	}

	public void PopupActionButtonCallback (int id)
	{
		if (!IsActive || !screenReady)
		{
			return;
		}

		StartCoroutine(PlayerRequestedChallenge(id));
	}

	public void FileControlCallback (int id)
	{
		if (!IsActive || !screenReady)
		{
			return;
		}

		StartCoroutine(DisplayFilePopup(id));
	}

	IEnumerator DisplayFilePopup (int id)
	{
		// If several misc controls share the id, the last one in the list is used.
		MiscControl control = null;

		foreach (MiscControl c in miscControls)
		{
			if (c.id == id)
			{
				control = c;
			}
		}

		if (control == null)
		{
			yield break;
		}

		CloseAllPopups();

		StartCoroutine(cam.PanTo(control.gameObject, true, true, false));

		control.OpenPopup();
	}

	public void FileQuitButtonCallback ()
	{
		if (!IsActive || !screenReady)
		{
			return;
		}

		CloseAllPopups();
	}

	public void TalkControlCallback (int id)
	{
		if (!IsActive || !screenReady)
		{
			return;
		}

		StartCoroutine(DisplayTalk(id));
	}

	IEnumerator DisplayTalk (int id)
	{
		CloseAllPopups();

		yield return StartCoroutine(CutsceneManager.instance.ForceCutscene("FirstTalkNode"));

		// The id is formatted with two digits, so id 7 plays "Talk_07"; FirstTalkNode is forced
		// before every talk.
		yield return StartCoroutine(CutsceneManager.instance.ForceCutscene(string.Format("Talk_{0:00}", id)));

		// The talk is marked used only after both cutscenes finish, then the nodes are refreshed
		// to reflect it.
		PlayerData.instance.SetTalkUsed(id);
		yield return StartCoroutine(RefreshFileAndTalkNodes());
	}
	
	public void CloseAllPopups (bool immediate = false)
	{
		CloseChallengePopups(immediate);
		CloseFilePopups(immediate);
	}

	void CloseChallengePopups (bool immediate = false)
	{
		foreach (ChallengeControl c in challengeControls.Values)
		{
			c.ClosePopup(immediate);
		}
	}

	void CloseFilePopups (bool immediate = false)
	{
		foreach (MiscControl c in miscControls)
		{
			c.ClosePopup(immediate);
		}
	}

	/// <summary>
	/// Clears screenHasFocus for the whole quiz, so this screen ignores input and shows the busy
	/// overlay. The BinaryUI view is kept persistent while its RunScreen coroutine runs, then
	/// removed.
	/// </summary>
	public IEnumerator DisplayQuiz (BinaryUIController.Mode mode)
	{
		screenHasFocus = false;
		UIView view = UINavigationController.Instance.CachedUIViews["BinaryUI"];

		UINavigationController.Instance.AddPersistent(view.name, true);
		yield return StartCoroutine(view.GetComponent<BinaryUIController>().RunScreen(mode));
		UINavigationController.Instance.RemovePersistent(view.name);

		screenHasFocus = true;
	}

	public void BackButtonCallback ()
	{
		if (!IsActive || !screenReady)
		{
			return;
		}

		GameManager.instance.RequestTitleUICallback();
	}

	public void DEBUG_UnlockAllLevels ()
	{
		foreach (ChallengeControl c in challengeControls.Values)
		{
			c.DEBUGUnlock();
		}

		foreach (MiscControl c in miscControls)
		{
			c.DEBUGUnlock();
		}

		// Sets the width at once to the furthest non-hidden challenge x plus 400, without easing
		// or the canvas-width minimum used in ResizeScrollContent.
		RectTransform r = scrollContentRef.GetComponent<RectTransform>();

		float maxChallengePos = 0f;

		foreach (ChallengeControl c in challengeControls.Values)
		{
			if (c.buttonState != ChallengeControl.ButtonStateEnum.hidden)
			{
				maxChallengePos = Mathf.Max(maxChallengePos, c.transform.localPosition.x + 400f);
			}
		}

		r.sizeDelta = new Vector2(maxChallengePos, r.sizeDelta.y);
	}

	public void BlockInput (bool block)
	{
		// Unity's object bool check skips the call when cam is missing or destroyed.
		if (cam)
		{
			cam.ForceBlockInput(block);
		}
	}
}
