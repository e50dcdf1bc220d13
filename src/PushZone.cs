// The game's own PushZone, re-created from its callers in src/ (not the original source).
using UnityEngine;

/// <summary>
/// Marks a push zone; its "ZonePush" trigger child is found by the racer.
/// </summary>
public class PushZone : MonoBehaviour
{
}
