// Stand-in for Ultimate Mobile's UM_GameServiceManager (plain re-implementation for the host; not the vendor's code).
using System;
using System.Collections.Generic;
using SA.Common.Models;
using SA.Common.Pattern;
using UnityEngine;
using Services = StandIn.GameServices;

// Sign-in and game-services client with no network: the connect attempt succeeds or fails per
// StandIn.GameServices.ConnectSucceeds (as the local stand-in player), scores and achievement
// progress live in StandIn.GameServices (kept in its file). Every call is logged; answers arrive on the next frame.
public class UM_GameServiceManager : Singleton<UM_GameServiceManager>
{
    public static event Action OnPlayerConnected;
    public static event Action OnPlayerDisconnected;
    public static event Action<UM_ConnectionState> OnConnectionStateChnaged;
    public static event Action<UM_Result> ActionLeaderboardsInfoLoaded;
    public static event Action<UM_LeaderboardResult> ActionScoresListLoaded;
    public static event Action<UM_LeaderboardResult> ActionScoreSubmitted;
    public static event Action<UM_Result> ActionAchievementsInfoLoaded;

    UM_ConnectionState state = UM_ConnectionState.DISCONNECTED;
    readonly List<Action> pending = new List<Action>();

    public UM_ConnectionState ConnectionSate => state;

    bool Connected => state == UM_ConnectionState.CONNECTED;

    void Update()
    {
        if (pending.Count == 0) return;
        var now = pending.ToArray();
        pending.Clear();
        foreach (var answer in now) answer();
    }

    void SetState(UM_ConnectionState s)
    {
        state = s;
        OnConnectionStateChnaged?.Invoke(s);
        if (s == UM_ConnectionState.CONNECTED) OnPlayerConnected?.Invoke();
        else if (s == UM_ConnectionState.DISCONNECTED) OnPlayerDisconnected?.Invoke();
    }

    static Error NotConnected => new Error("not connected (stand-in)");

    public void Connect()
    {
        Debug.Log("GameServices: connect (state " + state + ")");
        if (state != UM_ConnectionState.DISCONNECTED) return;
        SetState(UM_ConnectionState.CONNECTING);
        pending.Add(() =>
        {
            if (state != UM_ConnectionState.CONNECTING) return;
            if (Services.ConnectSucceeds)
            {
                Debug.Log("GameServices: connected as local stand-in player \"" + Services.PlayerName + "\"");
                SetState(UM_ConnectionState.CONNECTED);
            }
            else
            {
                Debug.Log("GameServices: connect failed (stand-in setting)");
                SetState(UM_ConnectionState.DISCONNECTED);
            }
        });
    }

    public void Disconnect()
    {
        Debug.Log("GameServices: disconnect (state " + state + ")");
        if (state != UM_ConnectionState.DISCONNECTED) SetState(UM_ConnectionState.DISCONNECTED);
    }

    public void LoadLeaderboardsInfo()
    {
        Debug.Log("GameServices: load leaderboards info");
        var result = new UM_Result(Connected ? null : NotConnected);
        pending.Add(() => ActionLeaderboardsInfoLoaded?.Invoke(result));
    }

    public void LoadAchievementsInfo()
    {
        Debug.Log("GameServices: load achievements info");
        var result = new UM_Result(Connected ? null : NotConnected);
        pending.Add(() => ActionAchievementsInfoLoaded?.Invoke(result));
    }

    public void ShowLeaderBoardUI(string leaderboardId)
    {
        Debug.Log("GameServices: show leaderboard UI " + leaderboardId + " (nothing drawn)");
    }

    public void ShowLeaderBoardsUI()
    {
        Debug.Log("GameServices: show leaderboards UI (nothing drawn)");
    }

    public void ShowAchievementsUI()
    {
        Debug.Log("GameServices: show achievements UI (nothing drawn)");
    }

    /// <summary>
    /// The span and collection arguments are ignored, and success depends only on the connection
    /// state, whereas the real class asks the platform's game service for the scores.
    /// </summary>
    public void LoadPlayerCenteredScores(string leaderboardId, int maxResults, UM_TimeSpan span, UM_CollectionType collection)
    {
        Debug.Log("GameServices: load " + maxResults + " player-centred scores of " + leaderboardId);
        var result = new UM_LeaderboardResult(Connected ? null : NotConnected);
        pending.Add(() => ActionScoresListLoaded?.Invoke(result));
    }

    public UM_Leaderboard GetLeaderboard(string leaderboardId)
    {
        return Services.Board(leaderboardId);
    }

    public void SubmitScore(string leaderboardId, long score)
    {
        if (Connected)
        {
            Debug.Log("GameServices: submit score " + score + " to " + leaderboardId);
            if (Services.Board(leaderboardId).Store(Services.PlayerId, Services.PlayerName, score)) Services.Save();
        }
        else
        {
            Debug.Log("GameServices: submit score " + score + " to " + leaderboardId + " failed: not connected");
        }
        var result = new UM_LeaderboardResult(Connected ? null : NotConnected);
        pending.Add(() => ActionScoreSubmitted?.Invoke(result));
    }

    public float GetAchievementProgress(UM_Achievement achievement)
    {
        return GetAchievementProgress(achievement.Id);
    }

    public float GetAchievementProgress(string achievementId)
    {
        return Services.AchievementProgress.TryGetValue(achievementId, out var p) ? p : 0f;
    }

    public void IncrementAchievementByCurrentSteps(UM_Achievement achievement, int steps)
    {
        if (!Connected)
        {
            Debug.Log("GameServices: achievement " + achievement.Id + " to " + steps + " steps ignored: not connected");
            return;
        }
        float percent = Math.Clamp(steps * 100f / achievement.Steps, 0f, 100f);
        float progress = Math.Max(GetAchievementProgress(achievement.Id), percent);
        Services.AchievementProgress[achievement.Id] = progress;
        Services.Save();
        Debug.Log("GameServices: achievement " + achievement.Id + " at " + steps + "/" + achievement.Steps + " steps (" + progress + "%)");
    }

    public void UnlockAchievement(string achievementId)
    {
        if (!Connected)
        {
            Debug.Log("GameServices: unlock achievement " + achievementId + " ignored: not connected");
            return;
        }
        Services.AchievementProgress[achievementId] = 100f;
        Services.Save();
        Debug.Log("GameServices: unlock achievement " + achievementId);
    }

    public void ResetAchievements()
    {
        Debug.Log("GameServices: reset achievements");
        Services.AchievementProgress.Clear();
        Services.Save();
    }
}
