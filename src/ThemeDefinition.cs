// The game's own ThemeDefinition, re-created from its callers in src/ (not the original source).
using System;
using UnityEngine;

/// <summary>
/// One colour theme. Callers test a theme reference as a bool ("if (theme)"), as with a Unity
/// asset, so a missing theme reads as false.
/// </summary>
[Serializable]
public class ThemeDefinition
{
    public Color racerEngineCol;
    public Color racerAccentCol;
    public Color racerBody;
    public Color grid;

    public static implicit operator bool(ThemeDefinition t)
    {
        return t != null;
    }
}
