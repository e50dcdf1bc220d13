// The game's own CameraFX, re-created from its callers in src/ (not the original source).
using System;
using UnityEngine;

/// <summary>
/// The post-effects camera; RenderRigManager ticks it after the chase camera.
/// </summary>
public class CameraFX : MonoBehaviour
{
    public void CustomLateUpdate()
    {
        throw new NotImplementedException();
    }
}
