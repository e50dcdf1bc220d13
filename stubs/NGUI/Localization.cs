// Stand-in for NGUI's Localization (plain re-implementation for the host; not NGUI's code).
// Reads Localization.csv beside the program (AppContext.BaseDirectory) on first use: the first row
// is KEY,<language 1>,<language 2>,...; each further row is a key and one cell per language. Cells
// may be quoted ("" for a quote) and then hold commas and line breaks; a written \n becomes a line
// break. An empty cell falls back to the first language's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public static class Localization
{
    static string[] languages;
    static Dictionary<string, string[]> table;
    static int current;

    public static string[] knownLanguages
    {
        get
        {
            Load();
            return languages;
        }
    }

    public static string language
    {
        get
        {
            Load();
            return languages.Length > 0 ? languages[current] : null;
        }
        set
        {
            Load();
            int index = Array.IndexOf(languages, value);
            if (index < 0)
            {
                Debug.LogWarning("Localization: unknown language " + value);
                return;
            }
            current = index;
        }
    }

    public static bool Exists(string key)
    {
        Load();
        return table.ContainsKey(key);
    }

    // An unknown key comes back as itself; an empty cell gives the first language's.
    public static string Get(string key)
    {
        Load();
        return table.TryGetValue(key, out string[] cells) && current < cells.Length ? (cells[current].Length > 0 ? cells[current] : cells[0]) : key;
    }

    static void Load()
    {
        if (table != null) return;
        table = new Dictionary<string, string[]>();
        languages = new string[0];
        string path = Path.Combine(AppContext.BaseDirectory, "Localization.csv");
        if (!File.Exists(path))
        {
            Debug.LogWarning("Localization: no file " + path);
            return;
        }
        List<List<string>> rows = ReadCsv(File.ReadAllText(path));
        if (rows.Count == 0) return;
        languages = rows[0].GetRange(1, rows[0].Count - 1).ToArray();
        for (int r = 1; r < rows.Count; r++)
        {
            List<string> row = rows[r];
            if (row.Count == 0 || row[0].Length == 0 || table.ContainsKey(row[0])) continue;
            var cells = new string[languages.Length];
            for (int c = 0; c < cells.Length; c++)
                cells[c] = c + 1 < row.Count ? row[c + 1].Replace("\\n", "\n") : "";
            table[row[0]] = cells;
        }
    }

    static List<List<string>> ReadCsv(string text)
    {
        var rows = new List<List<string>>();
        var row = new List<string>();
        var cell = new StringBuilder();
        bool quoted = false, any = false;
        for (int k = 0; k < text.Length; k++)
        {
            char ch = text[k];
            if (quoted)
            {
                if (ch != '"') cell.Append(ch);
                else if (k + 1 < text.Length && text[k + 1] == '"') { cell.Append('"'); k++; }
                else quoted = false;
                continue;
            }
            switch (ch)
            {
                case '"': quoted = true; any = true; break;
                case ',': row.Add(cell.ToString()); cell.Clear(); any = true; break;
                case '\r': break;
                case '\n':
                    if (any || cell.Length > 0) row.Add(cell.ToString());
                    if (row.Count > 0) rows.Add(row);
                    row = new List<string>();
                    cell.Clear();
                    any = false;
                    break;
                default: cell.Append(ch); any = true; break;
            }
        }
        if (any || cell.Length > 0) row.Add(cell.ToString());
        if (row.Count > 0) rows.Add(row);
        return rows;
    }
}
