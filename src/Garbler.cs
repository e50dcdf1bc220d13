// The game's own Garbler, re-created from its callers in src/ (not the original source).
using System.Text;
using UnityEngine;

// Corrupts the text a Typer on the same object draws, as a visual effect. PrepString marks a share
// of the letters as hazardous; every text the Typer draws goes through ReturnHazardousChars, which
// shows each marked letter as a block until Begin, then as a new random glyph on every draw, so the
// damage flickers.
public class Garbler : MonoBehaviour
{
    public float hazardShare = 0.08f;
    public string glyphs = "#%&@$*?!";

    const char hazard = '\u0001';
    bool begun;

    public string PrepString(string s)
    {
        begun = false;
        var sb = new StringBuilder(s);
        bool inTag = false;
        for (int i = 0; i < sb.Length; i++)
        {
            if (sb[i] == '<') inTag = true;
            else if (sb[i] == '>') inTag = false;
            else if (!inTag && char.IsLetter(sb[i]) && Random.value < hazardShare) sb[i] = hazard;
        }
        return sb.ToString();
    }

    public void Begin()
    {
        begun = true;
    }

    public string ReturnHazardousChars(string s)
    {
        if (s.IndexOf(hazard) < 0) return s;
        var sb = new StringBuilder(s);
        for (int i = 0; i < sb.Length; i++)
            if (sb[i] == hazard) sb[i] = begun ? glyphs[Random.Range(0, glyphs.Length)] : '▒';
        return sb.ToString();
    }
}
