// The game's own ControlState, re-created from its callers in src/ (not the original source).

// The racer's current controls: thrust, and steer left or right (both at once steers neither way).
public class ControlState
{
    public bool Accelerate;
    public bool Left;
    public bool Right;
}
