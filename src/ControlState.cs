// The game's own ControlState, re-created from its callers in src/ (not the original source).

/// <summary>
/// The racer's current control inputs.
/// </summary>
public class ControlState
{
    public bool Accelerate;
    public bool Left;
    public bool Right;
}
