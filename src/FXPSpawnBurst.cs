// The game's own FXPSpawnBurst, re-created from its callers in src/ (not the original source).
using System;
using UnityEngine;

/// <summary>
/// A one-shot particle burst whose colour can be set.
/// </summary>
public class FXPSpawnBurst : MonoBehaviour
{
    public void SetColour(Color c)
    {
        throw new NotImplementedException();
    }
}
