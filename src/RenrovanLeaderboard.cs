// The game's own RenrovanLeaderboard, re-created from its callers in src/ (not the original source).
using System.Collections.Generic;

// A window of one leaderboard's scores as GameServicesManager.GetPlayerCentredScores builds it
// (ranks in ascending order, the player's entry marked), read by LBContentController.
public class RenrovanLeaderboard
{
    public struct Score
    {
        public string playerName;
        public int rank;
        public float score;
        public bool isPlayer;
    }

    public List<Score> scores { get; } = new List<Score>();

    public RenrovanLeaderboard(string name)
    {
    }

    public void AddScore(string playerName, int rank, float score, bool isPlayer)
    {
        scores.Add(new Score { playerName = playerName, rank = rank, score = score, isPlayer = isPlayer });
    }
}
