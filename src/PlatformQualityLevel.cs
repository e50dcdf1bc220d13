// The game's own PlatformQualityLevel, re-created from its callers in src/ (not the original source).

/// <summary>
/// Device quality tier, lowest first. The value is also the Unity quality-level index (0 to 5).
/// </summary>
public enum PlatformQualityLevel
{
    VeryLow,
    Low,
    Medium,
    High,
    VeryHigh,
    Ultra
}
