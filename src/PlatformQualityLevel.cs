// The game's own PlatformQualityLevel, re-created from its callers in src/ (not the original source).

// Device quality tier, lowest first. The value is also the Unity quality-level index (0 to 5).
public enum PlatformQualityLevel
{
    VeryLow,
    Low,
    Medium,
    High,
    VeryHigh,
    Ultra
}
