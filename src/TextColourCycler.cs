/*
 * Each frame selects a GradientPack by the integer part of gradientNo. It colours the text, Shadow
 * and Outline from that pack at one shared time in 0–1. The time comes from absolute unscaled time
 * times both playback speeds, wrapped, so speeds 1 and 2 loop every half second. Changing a speed
 * can make the colour jump.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TextColourCycler : MonoBehaviour
{
    [Header("Gradients")]
    public List<GradientPack> gradientLibrary;
    [System.Serializable] public class GradientPack {
        public Gradient textCol;
        public Gradient shadowCol;
        public Gradient outlineCol;
        public float playbackSpeed = 1f;
    }
    /// <summary>
    /// Floored to an index, so any value from 1.0 to just under 2 selects the second pack.
    /// </summary>
    [Tooltip("corresponds to the nth pack in the library")] public float gradientNo;

    [Header("Recolour...")]
    public bool colourText = true;
    public bool colourShadow = true;
    public bool colourOutline = true;

    [Header("Animation driven...")]
    public float playbackSpeed = 1f;

    private Text text;
    private TextMeshProUGUI textMeshPro;
    private Shadow shadow;
    private Outline outline;

    private float time;

    void Start()
    {
        text = GetComponent<Text>();
        textMeshPro = GetComponent<TextMeshProUGUI>();
        shadow = GetComponent<Shadow>();
        outline = GetComponent<Outline>();
    }

    void Update()
    {
        var pack = gradientLibrary[Mathf.FloorToInt(gradientNo)];
        time = (Time.unscaledTime * playbackSpeed * pack.playbackSpeed) % 1f;
        if (colourText) {
            var col = pack.textCol.Evaluate(time);
            if (text) text.color = col;
            // Text and TextMeshPro get the same colour when both are present.
            if (textMeshPro) textMeshPro.color = col;
        }
        // Outline derives from Shadow in Unity UI, so the Shadow fetched in Start may itself be an
        // Outline.
        if (colourShadow) shadow.effectColor = pack.shadowCol.Evaluate(time);
        if (colourOutline) outline.effectColor = pack.outlineCol.Evaluate(time);
    }
}
