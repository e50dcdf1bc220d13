/*
 * Shows an access level counting down from 99 toward 1 as the unlock line moves from 0 to the x of
 * the challenge drawn as the prism. The text updates on the line's moved event once the prism
 * position is known. The number is shown as four digits, or XXXX from the Quarantine chapter on,
 * and it pulses when it changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using CUL.UI;

public class UnlockLineAccessLevelText : MonoBehaviour { // Attached to it's own UI element but only for my convenience - it could be part of the UnlockLine

    TextMeshProUGUI text;
    FeedbackPulse feedbackPulse;
    const string key = "UnlockLine_AccessLevel";
    const int maxLevel = 99; // Not 100, scary 
    int currentLevel = -1;
    GalaxyUIController controller;
    UnlockLine unlockLine;
    float currentOffset;
    float prismOffset;
    bool quarantine;
    bool subscribed = false;

    /// <summary>
    /// OnEnable runs before Start while unlockLine is still null, so the subscription here is the
    /// first that takes effect; the subscribed flag blocks a second one.
    /// </summary>
    void Start() {
        text = GetComponent<TextMeshProUGUI>();
        feedbackPulse = GetComponent<FeedbackPulse>();
        controller = UINavigationController.Instance.CachedUIViews[GameManager.galaxyView].GetComponent<GalaxyUIController>();
        unlockLine = controller.unlockLineRef.GetComponent<UnlockLine>();
        Reset();
        StartCoroutine(GetPrismOffset());
        SubscribeEvents();
    }
    void OnEnable() {
        SubscribeEvents();
    }
    void OnDisable() {
        UnsubscribeEvents();
    }
    void SubscribeEvents() {
        if(unlockLine && !subscribed) {
            unlockLine.Event_UnlockLine_Moved += OnUnlockLineMoved;
            subscribed = true;
        }
    }
    void UnsubscribeEvents() {
        if(unlockLine && subscribed) { 
            unlockLine.Event_UnlockLine_Moved -= OnUnlockLineMoved;
            subscribed = false;
        }
    }
    /// <summary>
    /// Waits for challenge controls, then takes the first prism-looking challenge's x. If none is
    /// found, the prism offset stays 0, and InverseLerp over an empty range returns 0, so the level
    /// stays 99.
    /// </summary>
    private IEnumerator GetPrismOffset() {
        while(controller.challengeControls.Count == 0) {
            yield return null;
        }
        foreach (ChallengeControl control in controller.challengeControls.Values) {
            if(control.challengeAppearance == ChallengeControl.ChallengeAppearance.ThePrism) {
                prismOffset = control.transform.localPosition.x;
                break;
            }
        }
        Refresh();
    }

    void OnUnlockLineMoved() {
        Refresh();
    }
    void Reset() {
        currentLevel = maxLevel;
        RefreshText();
    }
    private void Refresh() {
        if(unlockLine == null) { return; }
        currentOffset = unlockLine.transform.localPosition.x;
        var storyInfo = StoryManager.instance.GetStoryInfo();
        quarantine = storyInfo.chapter >= StoryManager.Chapter.Quarantine;
        // The level is floored. For example, a line halfway to the prism gives 99 + (1 - 99) * 0.5
        // = 50, shown as 0050. At or beyond the prism it is 1.
        int newLevel = Mathf.FloorToInt(Mathf.Lerp(maxLevel, 1, Mathf.InverseLerp(0, prismOffset, currentOffset)));
        // The text and the pulse change only when the level number changes.
        if(currentLevel != newLevel) {
            currentLevel = newLevel;
            RefreshText();
            RefreshFeedback();
        }
        
    }
    void RefreshText() {
        string levelStr;
        if(!quarantine) {
            levelStr = currentLevel.ToString("0000");
        }
        else {
            levelStr = "XXXX";
        }
        // The localized format string gets the four-character level text as its argument.
        text.text = string.Format(GameManager.GetString(key, true), levelStr);
    }
    void RefreshFeedback() {
        if(feedbackPulse) {
            feedbackPulse.Pulse();
        }
    }

}
