/*
 * Relays a Trigger message to a list of targets, each after its own delay in scaled or real time.
 * When targetCount is above zero, it fires only when the number of received triggers reaches
 * exactly that count. The count is cleared whenever the player restarts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RelayTrigger : MonoBehaviour {
    [System.Serializable]
    public class DelayTriggerInfo {
        public GameObject target;
        public float delay;
    }

    public List<DelayTriggerInfo> mTriggers;
    public bool ignoreTimeScale;
    [Tooltip("How many triggers must be received before firing. 0 is normal. Will only fire once in this mode.")]
    public int targetCount;

    int count;

    private void OnEnable() {
        // The restart hook is needed only in counting mode. Subscribing to it waits until the
        // level load completes before touching ChallengeManager.
        if (targetCount > 0 && LevelManager.instance) {
            LevelManager.instance.Event_LevelManager_LoadComplete += OnLevelManagerLoadComplete;
        }
    }

    private void OnLevelManagerLoadComplete() {
        LevelManager.instance.Event_LevelManager_LoadComplete -= OnLevelManagerLoadComplete;
        ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted += Reset;
    }

    private void OnDestroy() {
        if (targetCount > 0 && ChallengeManager.instance) {
            ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted -= Reset;
        }
    }

    private void Reset() {
        count = 0;
    }

    public void Trigger() {
        if (targetCount > 0) {
            count++;

            // The test is equality, not >=. With targetCount 3 the relay fires on the third call,
            // then stays silent until Reset sets count back to 0.
            if (count != targetCount) {
                return;
            }
        }

        foreach (var info in mTriggers) {
            StartCoroutine(DelayTrigger(info.target, info.delay));
        }
    }

    private IEnumerator DelayTrigger(GameObject target, float delay) {
        if (ignoreTimeScale) {
            yield return new WaitForSecondsRealtime(delay);
        } else {
            yield return new WaitForSeconds(delay);
        }

        // SendMessage calls a Trigger method on every component of the target object.
        target.SendMessage("Trigger");
    }

    private void OnDrawGizmosSelected() {
        DrawConnections();
    }

    private void OnDrawGizmos() {
        DrawConnections(0.3f);
    }

    private void DrawConnections(float alpha = 1f) {
        // Lines go to each non-null target. They are drawn at 0.3 alpha at all times, and again
        // fully opaque while the object is selected.
        Gizmos.color = Color.green.OverrideAlpha(alpha);

        foreach (var info in mTriggers) {
            if (info.target != null) {
                Gizmos.DrawLine(transform.position, info.target.transform.position);
            }
        }
    }
}
