// The game's own CameraController, re-created from its callers in src/ (not the original source).
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Pans the galaxy map's view: to a node, to a position for a cutscene and back, and can block
/// the player's scrolling.
/// </summary>
public class CameraController : MonoBehaviour
{
    public IEnumerator PanTo(GameObject target, bool a, bool b, bool c)
    {
        throw new NotImplementedException();
    }

    public IEnumerator CutscenePanTo(Vector2 pos)
    {
        throw new NotImplementedException();
    }

    public IEnumerator CutscenePanBack()
    {
        throw new NotImplementedException();
    }

    public void ForceBlockInput(bool block)
    {
        throw new NotImplementedException();
    }
}
