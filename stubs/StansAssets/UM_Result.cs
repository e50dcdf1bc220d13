// Stand-in for Ultimate Mobile's UM_Result / UM_LeaderboardResult (plain re-implementation for the host; not the vendor's code).
using SA.Common.Models;

public class UM_Result
{
    public UM_Result(Error error) { Error = error; }

    public Error Error { get; }
    public bool IsSucceeded => Error == null;
}

public class UM_LeaderboardResult : UM_Result
{
    public UM_LeaderboardResult(Error error) : base(error) { }
}
