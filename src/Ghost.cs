// The game's own Ghost, re-created from its callers in src/ (not the original source).
using UnityEngine;

/// <summary>
/// Marks a racer as a ghost; replayName names the recorded run it replays (empty: no replay).
/// </summary>
public class Ghost : MonoBehaviour
{
    public string replayName;
}
