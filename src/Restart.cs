/*
 * Sets the restart button's visibility and clickability from the challenge state. It is hidden
 * while the objective or success screen is up, shown but disabled during the intro unless the
 * intro shows the objective UI, shown and clickable while the challenge is Active, and hidden in
 * any other state. Subscriptions to the current ChallengeManager are added for each level and
 * removed on unload or destroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class Restart : MonoBehaviour {
    Button button;

	void Awake() {
        button = GetComponent<Button>();
		SubscribeEvents();
	}

    void OnDestroy() {
		UnsubscribeEvents();
		// Also removes the challenge handlers when a manager still exists, so they are cleared
		// even if no unload event came before destruction.
		if (ChallengeManager.instance) OnExitingLevel();
    }
	
	void SubscribeEvents() {
		RenderRigManager.Event_RenderRigManager_NewLevel += OnNewLevel;
		RenderRigManager.Event_RenderRigManager_UnloadingLevel += OnExitingLevel;
	}
	
	void UnsubscribeEvents() {
		RenderRigManager.Event_RenderRigManager_NewLevel -= OnNewLevel;
		RenderRigManager.Event_RenderRigManager_UnloadingLevel -= OnExitingLevel;
	}

    void OnNewLevel() {
        ChallengeManager.instance.Event_ChallengeManager_ChallengeStateChanged += OnChallengeStateChange;
        ChallengeManager.instance.Event_ChallengeManager_ObjectiveScreenEnabled += OnSuccessScreenEnabled;
        ChallengeManager.instance.Event_ChallengeManager_ObjectiveScreenDisabled += OnSuccessScreenDisabled;
	}

    void OnExitingLevel() {
        ChallengeManager.instance.Event_ChallengeManager_ChallengeStateChanged -= OnChallengeStateChange;
        ChallengeManager.instance.Event_ChallengeManager_ObjectiveScreenEnabled -= OnSuccessScreenEnabled;
        ChallengeManager.instance.Event_ChallengeManager_ObjectiveScreenDisabled -= OnSuccessScreenDisabled;
	}

    void OnChallengeStateChange() {
		ChallengeManager.ChallengeState newState = ChallengeManager.instance.challengeState;
		if (newState == ChallengeManager.ChallengeState.Intro) {
            // Intro visibility is the inverse of showObjUIOnIntro: when the objective UI shows on
            // intro, the button is hidden.
            SetVisible(!ChallengeManager.instance.showObjUIOnIntro);
			SetInteractable(false);
		}
		else if (newState == ChallengeManager.ChallengeState.Active) {
            SetVisible(true);
			SetInteractable(true);
		}
        else {
            SetVisible(false);
        }
    }

    void OnSuccessScreenEnabled() {
        SetVisible(false);
    }

    void OnSuccessScreenDisabled() {
        SetVisible(true);
    }

    void SetInteractable(bool interactable) {
        button.interactable = interactable;
    }

    /// <summary>
    /// Toggles the whole GameObject. The event handlers still run while it is inactive, because
    /// they are delegates held by the managers.
    /// </summary>
    void SetVisible(bool v) {
        gameObject.SetActive(v);
    }
}
