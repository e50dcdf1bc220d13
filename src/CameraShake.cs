// The game's own CameraShake, re-created from its callers in src/ (not the original source).
using System;
using UnityEngine;

/// <summary>
/// Shakes its camera by a magnitude for a time.
/// </summary>
public class CameraShake : MonoBehaviour
{
    public void Shake(float magnitude, float time)
    {
        throw new NotImplementedException();
    }
}
