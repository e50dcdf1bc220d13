// Stand-in for Ultimate Mobile's enums UM_ConnectionState, UM_TimeSpan, UM_CollectionType (plain re-implementation for the host; not the vendor's code).
public enum UM_ConnectionState { DISCONNECTED, CONNECTING, CONNECTED }

// The stand-in keeps one all-time, global table per leaderboard.
public enum UM_TimeSpan { ALL_TIME }

public enum UM_CollectionType { GLOBAL }
