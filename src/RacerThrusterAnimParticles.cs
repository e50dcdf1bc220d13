/*
 * Each LateUpdate recolours every live particle by its age, using a gradient built from the
 * RacerThruster colours on the same object. The gradient is rebuilt whenever the theme changes.
 */
using UnityEngine;

public class RacerThrusterAnimParticles : MonoBehaviour {

    RacerThruster racerThruster;
    ParticleSystem ps;
    ParticleSystem.Particle[] particles;
    Gradient gradient;
    Color engineColour;
    Color accentColour;

    void OnEnable() {
        ThemeManager.Event_ThemeManager_ThemeChanged += OnThemeChange;
    }

    void Awake() {
        racerThruster = GetComponent<RacerThruster>();
        ps = GetComponent<ParticleSystem>();
        // The buffer is sized once to maxParticles, and GetParticles fills at most that many.
        particles = new ParticleSystem.Particle[ps.maxParticles];

        gradient = new Gradient();
        engineColour = racerThruster.engineCol;
        accentColour = racerThruster.accentCol;

        Refresh();
    }

    void OnDisable() {
        ThemeManager.Event_ThemeManager_ThemeChanged -= OnThemeChange;
    }

    void LateUpdate() {

        int count = ps.GetParticles(particles);
        for(int i = 0; i < count; i++) {
            // Age fraction: with startLifetime 2 and 1.5 s remaining, this gives 0.25, which is
            // the accent colour key.
            particles[i].startColor = gradient.Evaluate(1 - particles[i].remainingLifetime / ps.startLifetime);
        }
        ps.SetParticles(particles, count);
    }

    private void Refresh() {
        CalculateGradient();
    }

    /// <summary>
    /// Colour is the accent colour up to 0.25, then blends to the engine colour at 0.65 and holds
    /// it to 1. Alpha peaks at the engine alpha × 1.5 at 0.65, drops to 0.25 at 0.9 and reaches 0
    /// at 1.
    /// </summary>
    private void CalculateGradient() {
        var colourKeys = new GradientColorKey[3];
        var alphaKeys = new GradientAlphaKey[4];

        colourKeys[0].color = accentColour;
        colourKeys[0].time = 0.25f;
        alphaKeys[0].alpha = accentColour.a;
        alphaKeys[0].time = 0.25f;

        colourKeys[1].color = engineColour;
        colourKeys[1].time = 0.65f;
        alphaKeys[1].alpha = engineColour.a * 1.5f;
        alphaKeys[1].time = 0.65f;

        colourKeys[2].color = engineColour;
        colourKeys[2].time = 1f;
        alphaKeys[2].alpha = 0.25f;
        alphaKeys[2].time = 0.9f;

        alphaKeys[3].alpha = 0f;
        alphaKeys[3].time = 1f;

        gradient.SetKeys(colourKeys, alphaKeys);
    }

    private void OnThemeChange() {
        ThemeDefinition theme = ThemeManager.instance.GetCurrentTheme();
        engineColour = theme.racerEngineCol;
        accentColour = theme.racerAccentCol;
        Refresh();
    }
}
