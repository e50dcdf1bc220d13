// The game's own DummyInput, re-created from its callers in src/ (not the original source).
using UnityEngine;

// Drives a dummy racer (one DummySpawner sends past the player): it thrusts all the time and never
// steers, so the walls' thrust alone steers it. A dummy spawned in a running challenge missed the
// event that frees racers at the start, so it frees its own body.
public class DummyInput : MonoBehaviour
{
    void Awake()
    {
        GetComponent<Racer>().controls.Accelerate = true;
    }

    void Start()
    {
        if (ChallengeManager.instance && ChallengeManager.instance.challengeState == ChallengeManager.ChallengeState.Active)
            GetComponent<Rigidbody2D>().isKinematic = false;
    }
}
