// The game's own BenchmarkUI, re-created from its callers in src/ (not the original source).
using System;
using UnityEngine;

/// <summary>
/// The screen shown while the render benchmark runs.
/// </summary>
public class BenchmarkUI : MonoBehaviour
{
    public void PrepareVisuals()
    {
        throw new NotImplementedException();
    }
}
