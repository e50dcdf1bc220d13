// The game's own DummyInput, re-created from its callers in src/ (not the original source).
using UnityEngine;

/// <summary>
/// Marks a racer driven without player input (a dummy racer).
/// </summary>
public class DummyInput : MonoBehaviour
{
}
