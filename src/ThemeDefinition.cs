// The game's own ThemeDefinition, re-created from its callers in src/ (not the original source).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

// One colour theme, an asset-like object (callers test it as a bool: "if (theme)"). It holds only
// the colours the game reads. The named themes are read once from Themes.json beside the program
// (name -> colours as hex RRGGBBAA) and shared, as assets are.
public class ThemeDefinition : UnityEngine.Object
{
    public Color racerEngineCol;
    public Color racerAccentCol;
    public Color racerBody;
    public Color grid;

    static List<ThemeDefinition> themes;

    // The named theme, or null if there is none by that name.
    public static ThemeDefinition Find(string themeName)
    {
        if (themes == null) themes = Load(Path.Combine(AppContext.BaseDirectory, "Themes.json"));
        return themes.Find(t => t.name == themeName);
    }

    static List<ThemeDefinition> Load(string path)
    {
        var list = new List<ThemeDefinition>();
        using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
            foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                list.Add(new ThemeDefinition
                {
                    name = p.Name,
                    racerEngineCol = Hex(p.Value, "racerEngineCol"),
                    racerAccentCol = Hex(p.Value, "racerAccentCol"),
                    racerBody = Hex(p.Value, "racerBody"),
                    grid = Hex(p.Value, "grid"),
                });
        return list;
    }

    static Color Hex(JsonElement e, string key)
    {
        uint v = Convert.ToUInt32(e.GetProperty(key).GetString(), 16);
        return new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
    }

    // A new theme part way from a to b (t clamped to 0..1), named after b.
    public static ThemeDefinition Lerp(ThemeDefinition a, ThemeDefinition b, float t)
    {
        return new ThemeDefinition
        {
            name = b.name,
            racerEngineCol = Color.Lerp(a.racerEngineCol, b.racerEngineCol, t),
            racerAccentCol = Color.Lerp(a.racerAccentCol, b.racerAccentCol, t),
            racerBody = Color.Lerp(a.racerBody, b.racerBody, t),
            grid = Color.Lerp(a.grid, b.grid, t),
        };
    }
}
