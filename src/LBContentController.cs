// The game's own LBContentController, re-created from its callers in src/ (not the original source).
using System;
using UnityEngine;

/// <summary>
/// A list of leaderboard entries shown in the galaxy-map popup or in the racing HUD.
/// </summary>
public class LBContentController : MonoBehaviour
{
    public enum DisplayContext { GalaxyUI, RacingUI }

    public void Init(int leaderboardID, DisplayContext context, int entryCount)
    {
        throw new NotImplementedException();
    }
}
