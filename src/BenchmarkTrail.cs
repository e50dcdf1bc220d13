// The game's own BenchmarkTrail, re-created from its callers in src/ (not the original source).
using System;
using UnityEngine;

/// <summary>
/// The track drawn during the render benchmark; RenderRigManager waits until it is done.
/// </summary>
public class BenchmarkTrail : MonoBehaviour
{
    public bool YaDone()
    {
        throw new NotImplementedException();
    }
}
