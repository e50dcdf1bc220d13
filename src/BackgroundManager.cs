// The game's own BackgroundManager, re-created from its callers in src/ (not the original source).
using System.Collections.Generic;
using UnityEngine;

// The level's procedural background: one to three GridFactory layers built as children, each with
// its shape, depth, rotation, spacing and strength drawn from one seed. Start picks a random seed
// unless OverrideSeed gave one; OverrideSeed after Start rebuilds the layers. Destroying the
// object removes the background.
public class BackgroundManager : MonoBehaviour
{
    int seed;
    bool seedOverridden;
    bool started;
    Material gridMaterial;

    void Start()
    {
        if (!seedOverridden) seed = Random.Range(0, int.MaxValue);
        started = true;
        Build();
    }

    public void OverrideSeed(int seed)
    {
        this.seed = seed;
        seedOverridden = true;
        if (started) Build();
    }

    void Build()
    {
        var old = new List<GameObject>();
        foreach (Transform child in transform) old.Add(child.gameObject);
        foreach (GameObject go in old) DestroyImmediate(go);

        if (!gridMaterial) gridMaterial = new Material(Shader.Find("Vectrosity/GridLine")) { name = "Background Grid" };
        var rng = new System.Random(seed);
        int layers = 1 + rng.Next(3);
        for (int i = 0; i < layers; i++)
        {
            var go = new GameObject("Background Grid " + i);
            go.SetActive(false);
            go.transform.SetParent(transform, false);
            var grid = go.AddComponent<GridFactory>();
            grid.gridShape = rng.Next(2) == 0 ? GridFactory.GridShape.Square : GridFactory.GridShape.EquilateralTriangle;
            grid.depth = 20f + i * 90f + rng.Next(60);
            grid.rotation = rng.Next(12) * 15f;
            grid.gridlineSpacing = 10f + rng.Next(4) * 5f;
            grid.minorGridlinesBetween = 2 + rng.Next(3);
            grid.gridlineMaterial = gridMaterial;
            float strength = 0.35f + (float)rng.NextDouble() * 0.4f;
            grid.gridlineColor = new Color(1f, 1f, 1f, strength);
            grid.gridlineMinorColor = new Color(1f, 1f, 1f, strength * 0.5f);
            go.SetActive(true);
        }
    }
}
