/*
 * Animates this zone's material. Every fourth frame it picks a random texture offset, sometimes
 * mirrors the tiling on each axis, and recolours the material with a slowly swinging hue and a
 * flickering, noise-driven brightness.
 */
using UnityEngine;

public class NoThrustZone : MonoBehaviour {

    private Material mat;
    private Color originalCol;

    private Vector2 tiling = Vector2.one;
    private Vector2 offsets = Vector2.zero;

    private void Start() {
        // sharedMaterial is the asset itself, so these edits show on every renderer that uses it.
        mat = GetComponent<MeshRenderer>().sharedMaterial;
        originalCol = mat.color;
    }

    private void Update() {
        // Only frames whose count is a multiple of 4 get past this, so the flicker runs at a
        // quarter of the frame rate.
        if (Time.frameCount % 4 != 0) {
            return;
        }

        // Integer Random.Range excludes its upper bound, so each offset is one of 0/32 to 30/32.
        offsets.x = Random.Range(0, 31) / 32f;
        offsets.y = Random.Range(0, 31) / 32f;

        if (Random.value > 0.75f) {
            tiling.x *= -1f;
        }

        if (Random.value > 0.75f) {
            tiling.y *= -1f;
        }

        mat.SetTextureScale("_MainTex", tiling);
        mat.SetTextureOffset("_MainTex", offsets);

        // As the sine runs from 1 to -1, hue moves between 0.8 and 1.0. Brightness sums three
        // noise samples weighted 0.1, 0.1 and 0.2, so it stays near the range 0 to 0.4.
        var h = 1f - ((Mathf.Sin(Time.unscaledTime * 1f) + 1f) * 0.1f);
        var s = 1f;
        var v = Mathf.PerlinNoise(0f, Time.unscaledTime * 1f) * 0.1f
            + Mathf.PerlinNoise(0.1f, Time.unscaledTime * 3f) * 0.1f
            + Mathf.PerlinNoise(0.1f, Time.unscaledTime * 9f) * 0.2f;

        mat.color = Color.HSVToRGB(h, s, v).OverrideAlpha(originalCol.a);
    }
}
