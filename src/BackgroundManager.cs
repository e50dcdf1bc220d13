// The game's own BackgroundManager, re-created from its callers in src/ (not the original source).
using System;
using UnityEngine;

/// <summary>
/// Builds a level's procedural background from a random seed.
/// </summary>
public class BackgroundManager : MonoBehaviour
{
    public void OverrideSeed(int seed)
    {
        throw new NotImplementedException();
    }
}
