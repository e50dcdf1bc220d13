// The game's own CameraUI, re-created from its callers in src/ (not the original source).
using System;
using UnityEngine;

/// <summary>
/// The UI camera; RenderRigManager ticks it after the chase camera.
/// </summary>
public class CameraUI : MonoBehaviour
{
    public void CustomLateUpdate()
    {
        throw new NotImplementedException();
    }
}
