// The game's own InputHandler, re-created from its callers in src/ (not the original source).
using System;
using UnityEngine;

/// <summary>
/// Turns the player's left/right presses into the racer's controls; input can be ignored and a
/// fixed input state forced instead.
/// </summary>
public class InputHandler : MonoBehaviour
{
    public void LeftPressed(bool pressed)
    {
        throw new NotImplementedException();
    }

    public void RightPressed(bool pressed)
    {
        throw new NotImplementedException();
    }

    public void SetIgnoreInput(bool ignore)
    {
        throw new NotImplementedException();
    }

    public void SetInputState(bool left, bool right)
    {
        throw new NotImplementedException();
    }
}
