// The game's own ThemeManager, re-created from its callers in src/ (not the original source).
using System;
using UnityEngine;

/// <summary>
/// Holds the current colour theme and moves it toward another theme over time; listeners are
/// told through Event_ThemeManager_ThemeChanged.
/// </summary>
public class ThemeManager : MonoBehaviour
{
    public static ThemeManager instance { get; private set; }

    public static event Action Event_ThemeManager_ThemeChanged;

    ThemeDefinition currentTheme;

    void Awake()
    {
        instance = this;
    }

    public ThemeDefinition GetCurrentTheme()
    {
        return currentTheme;
    }

    public void LerpToTheme(string themeName, float time, bool ignoreTimeScale)
    {
        throw new NotImplementedException();
    }

    public void LerpToTheme(ThemeDefinition theme, float time, bool ignoreTimeScale = false)
    {
        throw new NotImplementedException();
    }
}
