/*
 * On a Trigger message, asks the ChallengeManager, if there is one, to complete and exit silently.
 */
using UnityEngine;

public class QuitChallenge : MonoBehaviour {

    private void Trigger() {
        var cm = ChallengeManager.instance;

        if (cm != null) {
            cm.CompleteAndExitSilently();
        }
    }

}
