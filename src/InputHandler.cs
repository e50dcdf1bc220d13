// The game's own InputHandler, re-created from its callers in src/ (not the original source).
using UnityEngine;

// The player's controls on its racer. The racer thrusts on its own; holding one turn button steers
// that way, holding both brakes (no thrust), as the tutorial teaches. While input is ignored the
// buttons change nothing and SetInputState alone sets the controls: (true, true) holds the racer
// still, (false, false) lets it thrust straight on.
public class InputHandler : MonoBehaviour
{
    ControlState controls;
    bool ignoreInput;

    void Awake()
    {
        controls = GetComponent<Racer>().controls;
        SetInputState(false, false);
    }

    public void LeftPressed(bool pressed)
    {
        if (!ignoreInput) SetInputState(pressed, controls.Right);
    }

    public void RightPressed(bool pressed)
    {
        if (!ignoreInput) SetInputState(controls.Left, pressed);
    }

    public void SetIgnoreInput(bool ignore)
    {
        ignoreInput = ignore;
    }

    public void SetInputState(bool left, bool right)
    {
        controls.Left = left;
        controls.Right = right;
        controls.Accelerate = !(left && right);
    }
}
