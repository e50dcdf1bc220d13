/*
 * Fans out messages to three lists of objects: a plain Trigger to one list, and TriggerBool with
 * true or false to the other two. It fires when the player enters its trigger collider, or when it
 * receives Trigger or TriggerBool itself. With triggerOnce set it fires a single time, until a
 * player restart clears the spent flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class SendTrigger : MonoBehaviour {
    [Tooltip("A generic trigger will be sent to these. GO interprets.")]
    public List<GameObject> mTrigger;
    [Tooltip("'True' will be sent to these.")]
    public List<GameObject> mTriggerTrue;
    [Tooltip("'False' will be sent to these.")]
    public List<GameObject> mTriggerFalse;
    [Tooltip("Ensures we can only be triggered once.")]
    public bool triggerOnce;

    /// <summary>
    /// Set by SendMessages only when triggerOnce is on, and cleared by Reset.
    /// </summary>
    bool spent;

    private void OnEnable() {
        // The restart subscription waits until the level finishes loading, and is then moved over
        // to ChallengeManager.
        if (LevelManager.instance) {
            LevelManager.instance.Event_LevelManager_LoadComplete += OnLevelManagerLoadComplete;
        }
    }

    private void OnLevelManagerLoadComplete() {
        LevelManager.instance.Event_LevelManager_LoadComplete -= OnLevelManagerLoadComplete;
        ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted += Reset;
    }

    private void OnDestroy() {
        // Both handlers are removed, which covers destruction both before and after the load
        // completes.
        if (LevelManager.instance) {
            LevelManager.instance.Event_LevelManager_LoadComplete -= OnLevelManagerLoadComplete;
        }
        if (ChallengeManager.instance) {
            ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted -= Reset;
        }
    }

    private void OnTriggerEnter2D(Collider2D col) {
        // This early exit skips the player check. SendMessages repeats the spent check for calls
        // made through Trigger and TriggerBool.
        if (triggerOnce && spent) {
            return;
        }

        // Only the GameManager's player object counts; any other collider is ignored.
        if (col.gameObject == GameManager.instance.player) {
            SendMessages();
        }
    }

    /// <summary>
    /// The bool is ignored, so either value sends the same messages.
    /// </summary>
    public void TriggerBool(bool b) {
        SendMessages();
    }

    public void Trigger() {
        SendMessages();
    }

    private void SendMessages() {
        if (spent) return;
        // Assigning triggerOnce rather than true means that with triggerOnce off the flag stays
        // false and every call fires.
        spent = triggerOnce;

        // Null entries are skipped, so targets that were destroyed or never set do not stop the
        // fan-out.
        foreach (GameObject t in this.mTrigger)
            if (t != null)
                t.SendMessage("Trigger");

        foreach (GameObject t in this.mTriggerTrue)
            if (t != null)
                t.SendMessage("TriggerBool", true);

        foreach (GameObject t in this.mTriggerFalse)
            if (t != null)
                t.SendMessage("TriggerBool", false);
    }

    private void Reset() {
        spent = false;
    }

    private void OnDrawGizmosSelected() {
        DrawConnections();
    }

    private void OnDrawGizmos() {
        DrawConnections(0.3f);
    }

    /// <summary>
    /// Lines are colour coded: green for Trigger targets, blue for true targets and red for false
    /// targets.
    /// </summary>
    private void DrawConnections(float alpha = 1f) {
        Gizmos.color = Color.green.OverrideAlpha(alpha);

        foreach (GameObject t in this.mTrigger)
            if (t != null)
                Gizmos.DrawLine(this.transform.position, t.transform.position);

        Gizmos.color = Color.blue.OverrideAlpha(alpha);

        foreach (GameObject t in this.mTriggerTrue)
            if (t != null)
                Gizmos.DrawLine(this.transform.position, t.transform.position);

        Gizmos.color = Color.red.OverrideAlpha(alpha);

        foreach (GameObject t in this.mTriggerFalse)
            if (t != null)
                Gizmos.DrawLine(this.transform.position, t.transform.position);
    }
}
