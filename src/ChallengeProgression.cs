// The game's own ChallengeProgression, re-created from its callers in src/ (not the original source).

// Challenge settings types; _UIConfigEnum gives the values of the challenge table's UIConfig column
// (0: the full racing HUD).
public class ChallengeProgression
{
    public class Challenge
    {
        public enum _UIConfigEnum { Default, NoPauseOrObjInfo, NoTimeInfo, ResetOnly }
    }
}
