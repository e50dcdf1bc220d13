// Stand-in for NGUI's NGUIText (plain re-implementation for the host; not NGUI's code).
using UnityEngine;

public static class NGUIText
{
    static int Byte(float v) => Mathf.Clamp(Mathf.RoundToInt(v * 255f), 0, 255);

    // "RRGGBB" in upper-case hex.
    public static string EncodeColor24(Color c) => Byte(c.r).ToString("X2") + Byte(c.g).ToString("X2") + Byte(c.b).ToString("X2");

    // "AA" in upper-case hex.
    public static string EncodeAlpha(float a) => Byte(a).ToString("X2");
}
