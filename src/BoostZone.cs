// The game's own BoostZone, re-created from its callers in src/ (not the original source).
using UnityEngine;

/// <summary>
/// Marks a boost zone; its "ZoneBoost" trigger child is found by the racer.
/// </summary>
public class BoostZone : MonoBehaviour
{
}
