// Stand-in for Ultimate Mobile's UM_Leaderboard, UM_Score, UM_PlayerTemplate (plain re-implementation for the host; not the vendor's code).
using System;
using System.Collections.Generic;
using System.Linq;

public class UM_PlayerTemplate
{
    public UM_PlayerTemplate(string playerId, string name) { PlayerId = playerId; Name = name; }

    public string PlayerId { get; }
    public string Name { get; }
}

public class UM_Score
{
    internal long order;

    public UM_Score(UM_PlayerTemplate player, long score) { Player = player; LongScore = score; }

    public UM_PlayerTemplate Player { get; }
    public long LongScore { get; internal set; }
    public int Rank { get; internal set; }
    // Scores are thousandths of a second in this game, read back as a TimeSpan in milliseconds.
    public TimeSpan TimeScore => TimeSpan.FromMilliseconds(LongScore);
}

// In-memory table of one leaderboard: one entry per player id holding its best score, as the
// services keep it, ranked on every read (smaller first unless the id is in
// StandIn.GameServices.LargerIsBetter; ties by the order the scores were reached).
public class UM_Leaderboard
{
    readonly List<UM_Score> entries = new List<UM_Score>();
    static long nextOrder;

    public UM_Leaderboard(string id) { Id = id; }

    public string Id { get; }

    internal IEnumerable<UM_Score> Entries => entries;

    // Keeps the score if it is the player's first or better than its best; true if it was kept.
    internal bool Store(string playerId, string name, long score)
    {
        var entry = entries.Find(e => e.Player.PlayerId == playerId);
        if (entry == null)
        {
            entry = new UM_Score(new UM_PlayerTemplate(playerId, name), score);
            entries.Add(entry);
        }
        else if (StandIn.GameServices.LargerIsBetter.Contains(Id) ? score <= entry.LongScore : score >= entry.LongScore)
        {
            return false;
        }
        entry.LongScore = score;
        entry.order = nextOrder++;
        return true;
    }

    List<UM_Score> Ranked()
    {
        bool larger = StandIn.GameServices.LargerIsBetter.Contains(Id);
        var list = (larger ? entries.OrderByDescending(e => e.LongScore) : entries.OrderBy(e => e.LongScore))
            .ThenBy(e => e.order).ToList();
        for (int i = 0; i < list.Count; i++) list[i].Rank = i + 1;
        return list;
    }

    public List<UM_Score> GetScoresList(UM_TimeSpan span, UM_CollectionType collection)
    {
        return Ranked();
    }

    public UM_Score GetCurrentPlayerScore(UM_TimeSpan span, UM_CollectionType collection)
    {
        return Ranked().Find(e => e.Player.PlayerId == StandIn.GameServices.PlayerId);
    }

    public UM_Score GetScore(int rank, UM_TimeSpan span, UM_CollectionType collection)
    {
        var list = Ranked();
        return rank >= 1 && rank <= list.Count ? list[rank - 1] : null;
    }
}
