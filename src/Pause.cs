/*
 * Shows or hides a pause button according to the challenge state, in one of two variants: one for
 * before the challenge is passed and one for after. Awake subscribes to the level events. Each new
 * level adds handlers to the ChallengeManager instance's events, and unloading removes them. On
 * the first show in each level, and on each restart or run start, the button pulses and its
 * outline grows.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Pause : MonoBehaviour {

    public enum PauseButtonType { PreCompletion, PostCompletion }    

    private Button button;

    public PauseButtonType pauseButtonType;

    public RectTransform highlight;

    public RectTransform highlightOutline;
    private Vector2 highlightOutlineOrigSize;
    /// <summary>
    /// Size in UI units that the outline grows to on each pulse.
    /// </summary>
    private Vector2 highlightOutlineTargetSize = new Vector2(60f, 60f);

    /// <summary>
    /// Reset on each new level, so the delayed first-show pulses play once per level.
    /// </summary>
    bool hasBeenVisible = false;

    private void Awake() {
        button = GetComponent<Button>();
        SubscribeEvents();
        if (highlightOutline) {
            highlightOutlineOrigSize = highlightOutline.sizeDelta;
        }
    }

    private void OnDestroy() {
        UnsubscribeEvents();
    }

#region Subscription

    void SubscribeEvents() {
        RenderRigManager.Event_RenderRigManager_NewLevel += OnNewLevel;
        RenderRigManager.Event_RenderRigManager_UnloadingLevel += OnExitingLevel;
        RenderRigManager.Event_RenderRigManager_RefreshUI += RefreshState;
    }

    void UnsubscribeEvents() {
        RenderRigManager.Event_RenderRigManager_NewLevel -= OnNewLevel;
        RenderRigManager.Event_RenderRigManager_UnloadingLevel -= OnExitingLevel;
        RenderRigManager.Event_RenderRigManager_RefreshUI -= RefreshState;
    }

    void OnNewLevel() {
        // These handlers are added to the manager instance's events for each level and removed in
        // OnExitingLevel, keeping the count balanced across levels.
        ChallengeManager.instance.Event_ChallengeManager_ChallengeStateChanged += RefreshState;
        ChallengeManager.instance.Event_ChallengeManager_ObjectiveScreenEnabled += OnSuccessScreenEnabled;
        ChallengeManager.instance.Event_ChallengeManager_ObjectiveScreenDisabled += OnSuccessScreenDisabled;
        ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted += Animate;
        ChallengeManager.instance.Event_ChallengeManager_PlayerRunStarted += Animate;
        hasBeenVisible = false;
    }

    void OnExitingLevel() {
        // make sure we arent a zombie
        ChallengeManager.instance.Event_ChallengeManager_ChallengeStateChanged -= RefreshState;
        ChallengeManager.instance.Event_ChallengeManager_ObjectiveScreenEnabled -= OnSuccessScreenEnabled;
        ChallengeManager.instance.Event_ChallengeManager_ObjectiveScreenDisabled -= OnSuccessScreenDisabled;
        ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted -= Animate;
        ChallengeManager.instance.Event_ChallengeManager_PlayerRunStarted -= Animate;

    }

    #endregion

    #region State

    /// <summary>
    /// During the intro, the button is hidden if the objective UI shows on the intro, and it is
    /// never clickable. When the challenge is active it is visible and clickable. In any other
    /// state it is hidden and its interactable flag is left as it was.
    /// </summary>
    void RefreshState() {
        ChallengeManager.ChallengeState state = ChallengeManager.instance.challengeState;

        if (state == ChallengeManager.ChallengeState.Intro) {
            SetVisible(!ChallengeManager.instance.showObjUIOnIntro);
            SetInteractable(false);
        }
        else if (state == ChallengeManager.ChallengeState.Active) {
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

    #endregion

    #region UI

    void Animate() {
        // feedback pulse
        if (highlight) {
            FeedbackPulse pulse = highlight.GetComponent<FeedbackPulse>();
            if (pulse) { pulse.Pulse(); }
        }

        // outline size
        if (highlightOutline) {
            FeedbackPulse pulse = highlightOutline.GetComponent<FeedbackPulse>();
            if (pulse) {
                pulse.Pulse();
                // Cancels any earlier outline tween and snaps back to the original size, so rapid
                // pulses each restart from the same size.
                LeanTween.cancel(gameObject);
                highlightOutline.sizeDelta = highlightOutlineOrigSize;
                LeanTween.value(
                    gameObject, highlightOutlineOrigSize, highlightOutlineTargetSize, pulse.transitionTime)
                    .setIgnoreTimeScale(true)
                    .setEase(LeanTweenType.easeOutCubic)
                    .setOnUpdate((Vector2 v) => { highlightOutline.sizeDelta = v; });
            }
        }
    }

    void SetInteractable(bool interactable) { button.interactable = interactable; }

    void SetVisible(bool v) {

        if (ChallengeManager.instance && v) {
            // When showing, the button is active only if its variant matches the completion state:
            // PreCompletion while the challenge is not yet passed, and PostCompletion after it is
            // passed.
            gameObject.SetActive(ChallengeManager.instance.successState == ChallengeManager.SuccessState.NotYetPassed == (pauseButtonType == PauseButtonType.PreCompletion));
            // Checked after activation because a coroutine cannot start on an inactive object;
            // otherwise the first-show pulses wait for a later call.
            if (!hasBeenVisible && gameObject.activeInHierarchy) {
                StartCoroutine(FirstTimeVisible());
                hasBeenVisible = true;
            }
        }
        else {
            // Hiding, or any call with no manager instance, sets the active flag directly.
            gameObject.SetActive(v);
        }
    }

    // this delay is a gross but necessary thing to ensure the player has
    // biffed their way back to the start line before the UI blast hits
    IEnumerator FirstTimeVisible() {
        // Realtime waits keep the two pulses 1.2 seconds apart even when the time scale is zero.
        yield return new WaitForSecondsRealtime(1.2f);
        Animate();
        yield return new WaitForSecondsRealtime(1.2f);
        Animate();
    }


    #endregion
}
