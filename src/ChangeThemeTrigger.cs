/*
 * Blends the theme manager to a chosen theme over transTime when triggered or enabled. With no
 * theme assigned, it uses the current challenge's theme name instead.
 */
using UnityEngine;

public class ChangeThemeTrigger : MonoBehaviour
{
    [Tooltip("leave this null to fall back on the level default")]
    public ThemeDefinition theme;
    public float transTime = 1.0f;
    public bool triggerOnEnable;

    private void OnEnable()
    {
        if (triggerOnEnable) Trigger();
    }

    void Trigger()
    {
        // With no theme manager present, nothing happens.
        if (ThemeManager.instance == null) return;
        if (theme)
        {
            ThemeManager.instance.LerpToTheme(theme, transTime, false);
        }
        else //fall back on level default
        {
            var themeName = ChallengeManager.instance.challenge._Theme;
            // An empty theme name on the challenge maps to "_default".
            if (themeName == string.Empty) themeName = "_default";
            ThemeManager.instance.LerpToTheme(themeName, transTime, false);
        }
    }
}
