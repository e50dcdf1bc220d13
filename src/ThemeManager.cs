// The game's own ThemeManager, re-created from its callers in src/ (not the original source).
using System;
using System.Collections;
using UnityEngine;

// Holds the current colour theme (starting at "_default") and moves it toward another theme over
// time. Each step makes a new ThemeDefinition, so a theme kept from GetCurrentTheme stays as it
// was; listeners are told through Event_ThemeManager_ThemeChanged after every change.
public class ThemeManager : MonoBehaviour
{
    public static ThemeManager instance { get; private set; }

    public static event Action Event_ThemeManager_ThemeChanged;

    ThemeDefinition currentTheme;
    Coroutine lerp;

    void Awake()
    {
        instance = this;
        currentTheme = ThemeDefinition.Find("_default");
    }

    public ThemeDefinition GetCurrentTheme()
    {
        return currentTheme;
    }

    public void LerpToTheme(string themeName, float time, bool ignoreTimeScale)
    {
        ThemeDefinition theme = ThemeDefinition.Find(themeName);
        if (theme == null)
        {
            Debug.LogWarning("ThemeManager: no theme named '" + themeName + "'");
            return;
        }
        LerpToTheme(theme, time, ignoreTimeScale);
    }

    // A new lerp replaces a running one and starts from the colours reached so far. A time of 0
    // or less sets the theme at once; a missing theme changes nothing.
    public void LerpToTheme(ThemeDefinition theme, float time, bool ignoreTimeScale = false)
    {
        if (!theme) return;
        Debug.Log("ThemeManager: lerp to " + theme.name + " over " + time + " s");
        if (lerp != null) StopCoroutine(lerp);
        lerp = StartCoroutine(Lerp(currentTheme, theme, time, ignoreTimeScale));
    }

    IEnumerator Lerp(ThemeDefinition from, ThemeDefinition to, float time, bool ignoreTimeScale)
    {
        for (float t = 0f; t < time; )
        {
            yield return null;
            t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            if (t < time) SetTheme(ThemeDefinition.Lerp(from, to, t / time));
        }
        SetTheme(to);
    }

    void SetTheme(ThemeDefinition theme)
    {
        currentTheme = theme;
        if (Event_ThemeManager_ThemeChanged != null) Event_ThemeManager_ThemeChanged();
    }
}
