// The game's own RenrovanLeaderboard, re-created from its callers in src/ (not the original source).
using System.Collections.Generic;

/// <summary>
/// A window of leaderboard scores, in the order they were added.
/// </summary>
public class RenrovanLeaderboard
{
    struct Score
    {
        public string playerName;
        public int rank;
        public float score;
        public bool isPlayer;
    }

    readonly string name;
    readonly List<Score> scores = new List<Score>();

    public RenrovanLeaderboard(string name)
    {
        this.name = name;
    }

    public void AddScore(string playerName, int rank, float score, bool isPlayer)
    {
        scores.Add(new Score { playerName = playerName, rank = rank, score = score, isPlayer = isPlayer });
    }
}
