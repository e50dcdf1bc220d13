/*
 * Connects the game to platform game services through the Ultimate Mobile UM_GameServiceManager
 * singleton, reads and submits leaderboard scores, and unlocks achievements, re-raising the
 * service's callbacks as its own static events. Awake wires things in a fixed order: connection
 * and data listeners, then network tracking, then achievement tests. After that, a connect or
 * sign-out follows the player's useGameServices setting whenever game init completes or settings
 * change. Leaderboard reads only use data the service has already loaded, so callers request
 * scores, wait for GSManager_LeaderboardDataChanged, then build a view. Network reachability is
 * judged from successful service traffic and from a timed ping, and the newer of the two wins.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using SA.Common.Models;
using SA.Common.Pattern;
using System.Collections;
using System.Collections.Generic;
using System;

public class GameServicesManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and read through the static instance property; a second component logs an error
    /// and replaces the first.
    /// </summary>
    static GameServicesManager _instance;

    // Event to listen for in order to stop thinking the player is disconnected. 
    // Event is called on state changes, not at the start of attempting a connect. 
    public static event Action GSManager_ConnectionStateChanged; 

    /// <summary>
    /// Called when sufficient leaderboard data is loaded to display player scores & ranks
    /// </summary>
    public static event Action GSManager_LeaderboardDataChanged;

    // Ranged issue api calls returned fail status. 
    // Clear your cache. 
    public static event Action GSManager_LeaderboardRequestFailed;

    /// <summary>
    /// Called when a score is submitted to leaderboards
    /// </summary>
    public static event Action GSManager_PlayerScoreSubmitBegun;
    /// <summary>
    /// Raised from OnScoreSubmitted only when the service reports success. Network tracking also
    /// treats it as proof the network is up.
    /// </summary>
    public static event Action GSManager_PlayerScoreSubmitSuccess;
    /// <summary>
    /// Raised for every score-submit callback, whether it succeeded or failed, so listeners can end
    /// a waiting state either way.
    /// </summary>
    public static event Action GSManager_PlayerScoreSubmitResult;
    /// <summary>
    /// The integer value of each member indexes both acMap and acUnlocked, so a new member needs an
    /// entry at the same position in acMap.
    /// </summary>
    public enum Achievement
    {
        CompleteTutorialChapter,
        EarnShinyGems,
        CompleteSecurityNexus,
        FinishBinaryQuizzes,
        EarnManyShinyGems,
        CompleteThePrism,
        CompleteTheMessage,
        CompleteAllRogueChallenges,
        CompleteAllChallengesPerfectly,
        FinishManyRuns,
        ThrustOffWallsALot,
        MultiLapDodgewall,
        NoLeftTurnAttempt,
        UseAFile,
        CollectAllFiles,
        UseAllTalks
    };
    public static event Action GSManager_AchievementDataChanged;
    /// <summary>
    /// Carries the achievement passed to UnlockAchievement. It fires after the unlock request is
    /// sent, not when the service confirms it.
    /// </summary>
    public static event Action<Achievement> GSManager_AchievementUnlocked;

    /// <summary>
    /// Other covers every connection state that is neither CONNECTED nor DISCONNECTED, such as a
    /// connect still in progress.
    /// </summary>
    public enum ServiceState
    {
        Other,
        Disconnected,
        Connected
    };

    /// <summary>
    /// Every leaderboard read and request in this class uses this all-time span and the global
    /// collection, so cached lists and request results match.
    /// </summary>
    const UM_TimeSpan timeSpanDefault = UM_TimeSpan.ALL_TIME;
    const UM_CollectionType collectionDefault = UM_CollectionType.GLOBAL;

    /// <summary>
    /// One-shot guard for GuaranteeDataLoaded. Only that method sets it, so the leaderboard and
    /// achievement info loads are asked for once per instance.
    /// </summary>
    bool forceDataLoaded = false;

    /// <summary>
    /// Read fresh from the service on each access, so it can change between two reads in the same
    /// frame.
    /// </summary>
    public ServiceState serviceState
    {
        get
        {
            switch(Singleton<UM_GameServiceManager>.Instance.ConnectionSate)
            {
                case UM_ConnectionState.CONNECTED:
                    return ServiceState.Connected;
                case UM_ConnectionState.DISCONNECTED:
                    return ServiceState.Disconnected;
                default:
                    return ServiceState.Other;
            }
        }
    }

    public bool IsServiceConnected
    {
        get
        {
            return this.serviceState == ServiceState.Connected;
        }
    }

    /// <summary>
    /// Uses tracked timestamps rather than a live check, so the answer is only as fresh as the last
    /// service success or ping.
    /// </summary>
    public bool IsNetworkConnected
    {
        get
        {
            return GetNetworkState() == NetworkState.Connected;
        }
    }

    /// <summary>
    /// Init must run first because it subscribes the UM callbacks that raise this class's events.
    /// InitNetworkStateTracking and InitAchievements then subscribe to those events.
    /// </summary>
    void Awake()
    {
        if (_instance != null)
        {
            Debug.LogError("there's more than one instance of this singleton!!");
        }
        _instance = this;

        Init();
        InitNetworkStateTracking();
        InitAchievements();
    }

    public static GameServicesManager instance
    {
        get
        {
            return _instance;
        }
    }
    
    /// <summary>
    /// Several stats-changed events in one frame collapse into a single stats test here, because
    /// the flag is cleared right after the test.
    /// </summary>
    public void LateUpdate()
    {
        if(testStatsRelatedThisFrame)
        {
            TestAchievements_StatsRelated();
            testStatsRelatedThisFrame = false;
        }
    }

    /// <summary>
    /// Reads GameManager.instance on every use, so any logging path needs GameManager to exist
    /// before it runs.
    /// </summary>
    bool log
    {
        get
        {
            return GameManager.instance.verboseLogGameServices;
        }
    }

#region Core Init & Connection Methods
    /// <summary>
    /// Besides routing UM callbacks, this applies the useGameServices setting at once when
    /// skipFrontEnd is set, instead of only waiting for the init-complete event.
    /// </summary>
    void Init()
    {
        // Init listening for events that should trigger connect attempts.

        GameManager.Event_GameManager_InitComplete += OnGameInitComplete;
        PlayerData.Event_PlayerData_SettingsChanged += OnSettingsChanged;

        UM_GameServiceManager.OnPlayerConnected += OnConnected;
        UM_GameServiceManager.OnPlayerDisconnected += OnDisconnected;
        UM_GameServiceManager.OnConnectionStateChnaged += OnConnectionStateChanged;

        UM_GameServiceManager.ActionLeaderboardsInfoLoaded += OnLeaderboardsLoaded;
        UM_GameServiceManager.ActionScoresListLoaded += OnScoreDataReceived;
        UM_GameServiceManager.ActionScoreSubmitted += OnScoreSubmitted;

        UM_GameServiceManager.ActionAchievementsInfoLoaded += OnAchievementsLoaded;
        if(GameManager.instance.skipFrontEnd)
        {
            HandleUseGameServicesSetting();
        }
    }

    void OnGameInitComplete()
    {
        HandleUseGameServicesSetting();
    }

    void OnSettingsChanged()
    {
        HandleUseGameServicesSetting();
    }

    /// <summary>
    /// Connects when the setting is on and the service is not connected. Disconnects when the
    /// setting is off and it is connected. The Other state counts as not connected, so a connect is
    /// requested again.
    /// </summary>
    void HandleUseGameServicesSetting()
    {
        bool serviceOn = PlayerData.instance.GetSettings().useGameServices;
        if(serviceOn && serviceState != ServiceState.Connected)
        {
            Connect();
        }
        else if(serviceOn == false && serviceState == ServiceState.Connected)
        {
            // On Android, turning the setting off clears the Google default account rather than
            // calling Disconnect.
            if(Application.platform == RuntimePlatform.Android)
            {
                GooglePlay_SignOut();
            }
            else
            {
                Disconnect();
            }
        }
    }

    void Connect()
    {
        Singleton<UM_GameServiceManager>.Instance.Connect();
    }

    void Disconnect()
    {
        Singleton<UM_GameServiceManager>.Instance.Disconnect();
    }

    void GooglePlay_SignOut()
    {
        Singleton<GooglePlusAPI>.Instance.ClearDefaultAccount();
    }

    /// <summary>
    /// Stores useGameServices as true, so a successful connect marks services as enabled in the
    /// player's settings, then starts the one-time data load.
    /// </summary>
    void OnConnected()
    {
        PlayerData.instance.SetUseGameServices(true);
        GuaranteeDataLoaded();
    }

    void OnDisconnected()
    {
    }

    /// <summary>
    /// The leaderboard and achievement info loads answer through OnLeaderboardsLoaded and
    /// OnAchievementsLoaded, which raise the data-changed events.
    /// </summary>
    void GuaranteeDataLoaded()
    {
        if (forceDataLoaded == false)
        {
            Singleton<UM_GameServiceManager>.Instance.LoadLeaderboardsInfo();
            Singleton<UM_GameServiceManager>.Instance.LoadAchievementsInfo();
            forceDataLoaded = true;
        }
    }

    public void AttemptConnection()
    {
        Connect();
    }
#endregion

#region Leaderboards
    /// <summary>
    /// A leaderboard id passed to the public methods indexes this array, so valid ids run from 0 to
    /// 9; any other id throws IndexOutOfRangeException.
    /// </summary>
    readonly string[] lbMap = new string[]
    {
        "LB0",
        "LB1",
        "LB2",
        "LB3",
        "LB4",
        "LB5",
        "LB6",
        "LB7",
        "LB8",
        "LB9",
    };

    public void ShowLeaderboardUI(int id)
    {
        if (IsServiceConnected)
        {
            if(log)
            {
                Debug.Log("Showing leaderboard: " + id);
            }
            Singleton<UM_GameServiceManager>.Instance.ShowLeaderBoardUI(lbMap[id]);
        }
    }

    public void ShowLeaderboardsUI()
    {
        if(IsServiceConnected)
        {
            if(log)
            {
                Debug.Log("Showing leaderboards...");
            }
            Singleton<UM_GameServiceManager>.Instance.ShowLeaderBoardsUI();
        }
    }

    /// <summary>
    /// Only asks the service to load scores. The results arrive in OnScoreDataReceived, after which
    /// GetPlayerCentredScores can read them.
    /// </summary>
    public void RequestPlayerCentredScores(int id, int maxResults)
    {
        if(IsServiceConnected)
        {
            if(log)
            {
                Debug.Log("RequestPlayerCentredScores... id: " + id + " maxResults: " + maxResults);
            }

            // This seems to request more scores than asked for. 
            // Hence the divide by 2 when working out the rank start. 
            int collectionSize = maxResults + (maxResults - 1);

            // For maxResults 5, the collection size is 5 + 4 = 9 scores centred on the player.
            Singleton<UM_GameServiceManager>.Instance.LoadPlayerCenteredScores(   lbMap[id], 
                                                                                collectionSize,
                                                                                timeSpanDefault,
                                                                                collectionDefault            );
        }
    }

    /// <summary>
    /// Builds a window of up to maxResults entries from scores already loaded. It returns null when
    /// not connected or when the leaderboard is not known to the service.
    /// </summary>
    public RenrovanLeaderboard GetPlayerCentredScores(int id, int maxResults)
    {
        if(IsServiceConnected)
        {
            if (log)
            {
                Debug.Log("GetPlayerCentredScores... id: " + id + " maxresults: " + maxResults);
            }
            UM_Leaderboard lb = Singleton<UM_GameServiceManager>.Instance.GetLeaderboard(lbMap[id]);
            if (lb != null)
            {
                int scoreCount = lb.GetScoresList(timeSpanDefault, collectionDefault).Count;
                if(log)
                {
                    Debug.Log("leaderboard found. Contains " + scoreCount + " scores.");
                }

                RenrovanLeaderboard renrovanLeaderboard = new RenrovanLeaderboard(this.name);
                UM_Score playerScore = lb.GetCurrentPlayerScore(timeSpanDefault, collectionDefault);
                if (playerScore == null)
                {
                    if(log)
                    {
                        Debug.Log("player has no registered score.");
                    }
                }
                else
                {
                    if(log)
                    {
                        Debug.Log("Player's score has rank: " + playerScore.Rank + " and score: " + playerScore.TimeScore.TotalSeconds);
                    }
                }

                // With no player score the window is anchored at rank 1, so the top of the board
                // is shown.
                int pRank = 1;
                if(playerScore != null)
                {
                    pRank = playerScore.Rank;
                }
                // Centres the window on the player. With rank 10 and maxResults 5, the start is 10
                // - 2 = 8, covering ranks 8 to 12; the clamp keeps the start at 1 or higher.
                int startRank = Mathf.Clamp(pRank - (maxResults / 2), 1, int.MaxValue);

                // Array of our saved scores will cut-off before top scores unless we account for this. 
                int maxRank = 1;
                foreach(var score in lb.GetScoresList(timeSpanDefault, collectionDefault))
                {
                    if(score.Rank > maxRank)
                    {
                        maxRank = score.Rank;
                    }
                }
                // Pulls the window back so it ends at the deepest loaded rank. If the loaded ranks
                // stop at 11, maxStart is 11 - 4 = 7, so a start of 8 becomes 7 and ranks 7 to 11
                // are used.
                int maxStart = Mathf.Clamp(maxRank - (maxResults - 1), 1, int.MaxValue);
                if(startRank > maxStart)
                {
                    startRank = maxStart;
                }

                if (log)
                {
                    Debug.Log("startrank: " + startRank + " maxresults: " + maxResults);
                }

                // Ranks with no loaded score are skipped, so the result can hold fewer than
                // maxResults entries.
                for (int i = startRank; i < startRank + maxResults; i++)
                {
                    UM_Score score = lb.GetScore(i, timeSpanDefault, collectionDefault);
                    if (score != null)
                    {
                        // The player row is found by comparing PlayerId, not name, so players with
                        // the same name are still told apart.
                        bool isPlayer = playerScore != null && score.Player.PlayerId == playerScore.Player.PlayerId;
                        renrovanLeaderboard.AddScore(score.Player.Name, score.Rank, LongToFloat(score.LongScore), isPlayer);
                        if(log)
                        {
                            Debug.Log("adding score - name: " + score.Player.Name + " rank: " + i + " score: " + LongToFloat(score.LongScore) + " isPlayer: " + isPlayer);
                        }
                    }
                    else
                    {
                        if(log)
                        {
                            Debug.Log("no valid score for rank: " + i);
                        }
                    }
                }

                return renrovanLeaderboard;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns -1 when not connected, when the leaderboard is unknown, or when the player has no
    /// score on it.
    /// </summary>
    public int GetPlayerRank(int id)
    {
        if(IsServiceConnected)
        {
            if(log)
            {
                Debug.Log("GetPlayerRank... id: " + id);
            }
            UM_Score playerScore = GetPlayerScoreObj(lbMap[id]);
            if(playerScore != null)
            {
                if(log)
                {
                    Debug.Log("rank: " + playerScore.Rank);
                }
                return playerScore.Rank;
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns -1 for the same cases as GetPlayerRank. Scores are stored as thousandths and turned
    /// back into a float here.
    /// </summary>
    public float GetPlayerScore(int id)
    {
        if(IsServiceConnected)
        {
            if(log)
            {
                Debug.Log("GetPlayerScore... id: " + id);
            }
            UM_Score playerScore = GetPlayerScoreObj(lbMap[id]);
            if(playerScore != null)
            {
                if(log)
                {
                    Debug.Log("score: " + LongToFloat(playerScore.LongScore));
                }
                return LongToFloat(playerScore.LongScore);
            }
        }
        return -1;
    }

    /// <summary>
    /// GetPlayerScore returns -1 when there is no existing score, so the better-score check only
    /// runs when a positive score is already held. For SmallerIsBetter with a current 42.5, a new
    /// 43.0 is discarded.
    /// </summary>
    public void SubmitPlayerScore(int id, float score)
    {
        if(IsServiceConnected)
        {
            if(log)
            {
                Debug.Log("SubmitPlayerScore: id " + id + " : " + score);
            }

            // Avoid submitting worse scores.
            float currentScore = GetPlayerScore(id);
            if(currentScore > 0)
            {
                ChallengeManager.ScoreOrdering ordering = GetScoreOrderingById(id);
                if(log)
                {
                    Debug.Log("leaderboard: " + id + " has ordering: " + ordering.ToString());
                }
                if((ordering == ChallengeManager.ScoreOrdering.LargerIsBetter && score < currentScore) ||
                    (ordering == ChallengeManager.ScoreOrdering.SmallerIsBetter && score > currentScore))
                {
                    if(log)
                    {
                        Debug.Log("discarding worse player score for leaderboard: " + id + " - " + ordering.ToString() + ". OldScore: " + currentScore + " NewScore: " + score);
                    }
                    return;
                }
            }

           // Converts to thousandths, as FloatToLong shows. The Begun event fires right after the
           // request; Success and Result come later from OnScoreSubmitted.
           long longScore = FloatToLong(score);
           Singleton<UM_GameServiceManager>.Instance.SubmitScore(lbMap[id], longScore);
            if (GSManager_PlayerScoreSubmitBegun != null)
            {
                GSManager_PlayerScoreSubmitBegun();
            }
        }

    }

    private UM_Score GetPlayerScoreObj(string leaderboardID)
    {
        UM_Leaderboard lb = Singleton<UM_GameServiceManager>.Instance.GetLeaderboard(leaderboardID);
        if (lb != null)
        {
            return lb.GetCurrentPlayerScore(timeSpanDefault, collectionDefault);
        }
        return null;
    }

    /// <summary>
    /// Takes the score ordering from the first challenge row whose _Leaderboard matches the id. If
    /// no row matches, row 0 is used.
    /// </summary>
    ChallengeManager.ScoreOrdering GetScoreOrderingById(int leaderboardID)
    {
        int rowId = 0;
        var challenges = GameManager.instance.challenges.Rows;
        for(int i = 0; i < challenges.Count; i++)
        {
            if(challenges[i]._Leaderboard == leaderboardID)
            {
                rowId = i;
                break;
            }
        }
        ChallengeManager.RaceFormat race = (ChallengeManager.RaceFormat)challenges[rowId]._RaceFormat;
        return ChallengeManager.GetRaceFormatScoreOrder(race);
    }
    #region Callbacks
    void OnConnectionStateChanged(UM_ConnectionState state)
    {
        if(log)
        {
            Debug.Log("Connection state changed to: " + state.ToString());
        }
        if(GSManager_ConnectionStateChanged != null)
        {
            GSManager_ConnectionStateChanged();
        }
    }

    /// <summary>
    /// A failed leaderboard info load raises nothing, so listeners keep their old data.
    /// </summary>
    void OnLeaderboardsLoaded(UM_Result result)
    {
        if (log)
        {
            Debug.Log("OnLeaderboardsLoaded - result: " + result.IsSucceeded + " - " + (result.IsSucceeded ? string.Empty : result.Error.Description));
        }
        if (result.IsSucceeded && GSManager_LeaderboardDataChanged != null)
        {
            GSManager_LeaderboardDataChanged();
        }
    }

    /// <summary>
    /// A failed score load raises GSManager_LeaderboardRequestFailed instead of the data-changed
    /// event, so listeners can drop a cached view.
    /// </summary>
    void OnScoreDataReceived(UM_LeaderboardResult result)
    {
        if(log)
        {
            Debug.Log("OnScoreDataReceived - result: " + result.IsSucceeded + " - " + (result.IsSucceeded ? string.Empty : result.Error.Description));
        }
        if (result.IsSucceeded)
        {
            if (log)
            {
                Debug.Log("triggering GSManager_LeaderboardDataChanged");
            }

            if (GSManager_LeaderboardDataChanged != null)
            {
                GSManager_LeaderboardDataChanged();
            }
        }
        else
        {
            if (log)
            {
                Debug.Log("triggering GSManager_LeaderboardRequestFailed");
            }

            if(GSManager_LeaderboardRequestFailed != null)
            {
                GSManager_LeaderboardRequestFailed();
            }
        }
    }

    void OnScoreSubmitted(UM_LeaderboardResult result)
    {
        if (log)
        {
            Debug.Log("OnScoreSubmitted - result: " + result.IsSucceeded + " - " + (result.IsSucceeded ? string.Empty : result.Error.Description));
        }
        if (result.IsSucceeded && GSManager_PlayerScoreSubmitSuccess != null)
        {
            GSManager_PlayerScoreSubmitSuccess();
        }
        if (GSManager_PlayerScoreSubmitResult != null)
        {
            GSManager_PlayerScoreSubmitResult();
        }
    }
#endregion
#region Utils
    /// <summary>
    /// Scales to thousandths and rounds. For 12.3456, the result is 12345.6 rounded to 12346, which
    /// LongToFloat turns back into 12.346.
    /// </summary>
    public static long FloatToLong(float f)
    {
        return Mathf.RoundToInt(f * 1000f);
    }

    public static float LongToFloat(long l)
    {
        return l / 1000f;
    }
#endregion
#endregion

#region Achievements
    // Fuck Ultimate Mobile's achievements id system!
    readonly string[] acMap = new string[]
    {
        "AC0", //Achievement.CompleteTutorialChapter, 0
        "AC1", //Achievement.EarnShinyGems, 1
        "AC2", //Achievement.CompleteSecurityNexus, 2
        "AC3", //Achievement.FinishBinaryQuizzes, 3
        "AC4", //Achievement.EarnManyShinyGems, 4
        "AC5", //Achievement.CompleteThePrism, 5
        "AC6", //Achievement.CompleteTheMessage, 6
        "AC7", //Achievement.CompleteAllRogueChallenges, 7
        "AC8", //Achievement.CompleteAllChallengesPerfectly, 8
        "AC9", //Achievement.FinishManyRuns, 9
        "AC10", //Achievement.ThrustOffWallsALot, 10
        "AC11", //Achievement.MultiLapDodgewall, 11
        "AC12", //Achievement.NoLeftTurnAttempt, 12
        "AC13", //Achievement.UseAFile, 13
        "AC14", //Achievement.CollectAllFiles, 14
        "AC15", //Achievement.UseAllTalks, 15
    };

    /// <summary>
    /// Cached unlocked flag per achievement, one entry per enum member. The test methods read it to
    /// skip achievements already unlocked, and RefreshUnlockedAchievements rewrites it.
    /// </summary>
    bool[] acUnlocked = new bool[System.Enum.GetValues(typeof(Achievement)).Length];

    /// <summary>
    /// Step counts read from the Ultimate Mobile settings in InitAchievements. The stats test
    /// compares against them before sending incremental progress.
    /// </summary>
    int FinishManyRunsThreshold;
    int ThrustOffWallsALotThreshold;

    /// <summary>
    /// RefreshUnlockedAchievements runs here, in Awake, so the cache reflects whatever progress the
    /// service reports at that point. The step thresholds are also read here.
    /// </summary>
    void InitAchievements()
    {
        GSManager_AchievementDataChanged += OnAchievementDataChanged;
        RefreshUnlockedAchievements();

        PlayerData.Event_PlayerData_ChallengeDataChanged += TestAchievements_ChallengeRelated;
        PlayerData.Event_PlayerData_StoryDataChanged += TestAchievements_StoryRelated;
        PlayerData.Event_PlayerData_FileAndTalkDataChanged += TestAchievements_FileAndTalkRelated;
        PlayerData.Event_PlayerData_StatsChanged += OnStatsChanged;
        GameManager.Event_GameManager_LevelExpired += OnLevelExpired;

        FinishManyRunsThreshold = UltimateMobileSettings.Instance.GetAchievementById(acMap[(int)Achievement.FinishManyRuns]).Steps;
        ThrustOffWallsALotThreshold = UltimateMobileSettings.Instance.GetAchievementById(acMap[(int)Achievement.ThrustOffWallsALot]).Steps;
    }

    // Handling PlayerData stat changed events seems to have append after performing achievement tests.
    // Instead let's track & test them on late update.
    bool testStatsRelatedThisFrame = false;
    void OnStatsChanged()
    {
        testStatsRelatedThisFrame = true;
    }

	/// <summary>
	/// Runs all four groups of achievement checks in turn.
	/// </summary>
	void TestAllAchievements()
    {
        TestAchievements_ChallengeRelated();
        TestAchievements_StoryRelated();
        TestAchievements_FileAndTalkRelated();
        TestAchievements_StatsRelated();
    }

    /// <summary>
    /// Each chapter achievement checks a single challenge record picked through
    /// StoryManager.ChapterBounds. The cached flag is checked first, so records are only looked up
    /// for achievements not yet unlocked.
    /// </summary>
    void TestAchievements_ChallengeRelated()
    {
        if(!acUnlocked[(int)Achievement.CompleteTutorialChapter])
        {
            var record = PlayerData.instance.GetChallengeDataRecord(StoryManager.instance.ChapterBounds[1, 1]);
            if(record.isComplete)
            {
                UnlockAchievement(Achievement.CompleteTutorialChapter);
            }
        }

        if (!acUnlocked[(int)Achievement.CompleteSecurityNexus])
        {
            var record = PlayerData.instance.GetChallengeDataRecord(StoryManager.instance.ChapterBounds[2, 1]);
            if (record.isComplete)
            {
                UnlockAchievement(Achievement.CompleteSecurityNexus);
            }
        }

        if (!acUnlocked[(int)Achievement.CompleteThePrism])
        {
            var record = PlayerData.instance.GetChallengeDataRecord(StoryManager.instance.ChapterBounds[3, 1]);
            if (record.isComplete)
            {
                UnlockAchievement(Achievement.CompleteThePrism);
            }
        }

        if (!acUnlocked[(int)Achievement.CompleteTheMessage])
        {
            var record = PlayerData.instance.GetChallengeDataRecord(StoryManager.instance.ChapterBounds[5, 1]);
            if (record.isComplete)
            {
                UnlockAchievement(Achievement.CompleteTheMessage);
            }
        }

        if (!acUnlocked[(int)Achievement.CompleteAllRogueChallenges])
        {
            // The nested checks stop at the first incomplete record, so all of challenges 27, 29,
            // 32, 33 and 37 must be complete before this unlocks.
            var recA = PlayerData.instance.GetChallengeDataRecord(27);
            if (recA.isComplete)
            {
                var recB = PlayerData.instance.GetChallengeDataRecord(29);
                if (recB.isComplete)
                {
                    var recC = PlayerData.instance.GetChallengeDataRecord(32);
                    if (recC.isComplete)
                    {
                        var recD = PlayerData.instance.GetChallengeDataRecord(33);
                        if (recD.isComplete)
                        {
                            var recE = PlayerData.instance.GetChallengeDataRecord(37);
                            if (recE.isComplete)
                            {
                                UnlockAchievement(Achievement.CompleteAllRogueChallenges);
                            }
                        }
                    }
                }
            }
        }

        if (!acUnlocked[(int)Achievement.CompleteAllChallengesPerfectly])
        {
            // Needs exact equality of awarded and available stars.
            if(PlayerData.instance.GetTotalStarsAwarded() == PlayerData.instance.GetTotalStarsAvailable())
            {
                UnlockAchievement(Achievement.CompleteAllChallengesPerfectly);
            }
        }
    }

    void TestAchievements_StoryRelated()
    {
        StoryManager.StoryInfo info = PlayerData.instance.GetStoryData();
        if(!acUnlocked[(int)Achievement.EarnShinyGems])
        {
            if(info.coins > 0)
            {
                UnlockAchievement(Achievement.EarnShinyGems);
            }
        }

        if(!acUnlocked[(int)Achievement.EarnManyShinyGems])
        {
            // Strictly greater than 100000000 coins; a value of exactly that amount does not
            // unlock it.
            if(info.coins > 100000000)
            {
                UnlockAchievement(Achievement.EarnManyShinyGems);
            }
        }

        if(!acUnlocked[(int)Achievement.FinishBinaryQuizzes])
        {
            // All three quiz entries must be set. The list is indexed by the EndSequenceType
            // value.
            if(info.quizCompletion[(int)StoryManager.EndSequenceType.boolQuiz_XOR_AND] &&
                info.quizCompletion[(int)StoryManager.EndSequenceType.boolQuiz_MULTI_NOT] &&
                info.quizCompletion[(int)StoryManager.EndSequenceType.boolQuiz_MULTI_OR] )
            {
                UnlockAchievement(Achievement.FinishBinaryQuizzes);
            }
        }
    }

    void TestAchievements_FileAndTalkRelated()
    {
        if(!acUnlocked[(int)Achievement.UseAFile])
        {
            if(PlayerData.instance.GetAnyFileUsed())
            {
                UnlockAchievement(Achievement.UseAFile);
            }
        }

        if (!acUnlocked[(int)Achievement.CollectAllFiles])
        {
            // Needs exact equality with 13 collected files; a total above 13 does not unlock it.
            if(PlayerData.instance.GetTotalFilesCollected() == 13)
            {
                UnlockAchievement(Achievement.CollectAllFiles);
            }
        }

        if (!acUnlocked[(int)Achievement.UseAllTalks])
        {
            // Needs exact equality with 16 used talks, in the same way as the file count.
            if(PlayerData.instance.GetTotalTalkUsed() == 16)
            {
                UnlockAchievement(Achievement.UseAllTalks);
            }
        }
    }

    /// <summary>
    /// Reaching either threshold calls UpdateIncrementalAchievements, which sends progress for both
    /// incremental achievements.
    /// </summary>
    void TestAchievements_StatsRelated()
    {
        PlayerData.PlayerStats stats = PlayerData.instance.GetPlayerStats();
        if(!acUnlocked[(int)Achievement.FinishManyRuns])
        {
            if(stats.totalRuns >= FinishManyRunsThreshold)
            {
                UpdateIncrementalAchievements();
            }
        }
        
        if(!acUnlocked[(int)Achievement.ThrustOffWallsALot])
        {
            if(stats.thrustTime >= ThrustOffWallsALotThreshold)
            {
                UpdateIncrementalAchievements();
            }
        }

        if(!acUnlocked[(int)Achievement.MultiLapDodgewall])
        {
            if(stats.multiLapDodgewall)
            {
                UnlockAchievement(Achievement.MultiLapDodgewall);
            }
        }

        if(!acUnlocked[(int)Achievement.NoLeftTurnAttempt])
        {
            if(stats.noLeftTurnAttempt)
            {
                UnlockAchievement(Achievement.NoLeftTurnAttempt);
            }
        }
    }

    /// <summary>
    /// Sends current progress for both incremental achievements that are not yet cached as
    /// unlocked. OnLevelExpired calls this without a threshold check, so progress below the
    /// threshold is also reported.
    /// </summary>
    void UpdateIncrementalAchievements()
    {
        PlayerData.PlayerStats stats = PlayerData.instance.GetPlayerStats();

        if (!acUnlocked[(int)Achievement.FinishManyRuns])
        {
            UpdateIncrementalAchievement(Achievement.FinishManyRuns, stats.totalRuns);
        }
        if (!acUnlocked[(int)Achievement.ThrustOffWallsALot])
        {
            UpdateIncrementalAchievement(Achievement.ThrustOffWallsALot, Mathf.FloorToInt(stats.thrustTime));
        }
    }

    // Update new step value (integer) when using incremental achievements. 
    // newStepVal - need to gather player's progress for calculation. 
    public void UpdateIncrementalAchievement(Achievement a, int newStepVal)
    {
        if(IsAchievementUnlocked(a))
        {
            return;
        }

        // Returns without updating when the id is missing from the Ultimate Mobile settings or the
        // achievement is not set up as incremental.
        UM_Achievement achieve = UltimateMobileSettings.Instance.GetAchievementById(acMap[(int)a]);
        if(achieve == null || !achieve.IsIncremental)
        {
            return;
        }

        // Converts steps to percent. For example, 37 of 100 steps gives 37%. If the old progress
        // was 36.5%, the delta is 0.5% and the update is skipped. The skip keeps calls down to
        // about one per percent of progress, but never holds back the final step to 100%.
        float newPercentage = Mathf.Clamp((float)newStepVal / achieve.Steps * 100f, 0f, 100f);
        float oldPercentage = Mathf.Clamp(Singleton<UM_GameServiceManager>.Instance.GetAchievementProgress(achieve), 0f, 100f);
        float delta = Mathf.Clamp(newPercentage - oldPercentage, 0f, 100f);
        if(delta < 1 && newPercentage < 100)
        {
            if(log)
            {
                Debug.Log("Skipping Incremental update to " + a.ToString() + " : update is < 1% at " + delta + "%.");
            }
            return;
        }
        if(log)
        {
            Debug.Log("<color=yellow>Achievement incremented: " + a.ToString() + " : " + newStepVal + "/" + achieve.Steps + "</color>");
        }

        // *could* be a bug in UM where steps are fed in as float64, meanwhile number of steps is limited in UM's achievements settings to being a signed int (32bit). 
        Singleton<UM_GameServiceManager>.Instance.IncrementAchievementByCurrentSteps(achieve, newStepVal);
    
        // If this step brought progress to 100%, the forced unlock raises the unlock and
        // data-changed events, even though the progress check alone would now skip them.
        if(IsAchievementUnlocked(a))
        {
            UnlockAchievement(a, true);
        }
    }

    /// <summary>
    /// The log line runs before the check, so it also appears for achievements that are already
    /// unlocked. Raising GSManager_AchievementDataChanged re-reads every cached flag through
    /// OnAchievementDataChanged.
    /// </summary>
    public void UnlockAchievement(Achievement a, bool force = false)
    {
        if(log)
        {
            Debug.Log("<color=yellow>UnlockedAchievement: " + a.ToString() + "</color>");
        }

        if(force || ! IsAchievementUnlocked(a))
        {
            Singleton<UM_GameServiceManager>.Instance.UnlockAchievement(acMap[(int)a]);

            if(GSManager_AchievementUnlocked != null)
            {
                GSManager_AchievementUnlocked(a);
            }

            if(GSManager_AchievementDataChanged != null)
            {
                GSManager_AchievementDataChanged();
            }
        }
    }

    /// <summary>
    /// Asks the service for progress on each call, unlike the acUnlocked cache. An achievement
    /// counts as unlocked only at 100% progress or more.
    /// </summary>
    public bool IsAchievementUnlocked(Achievement a)
    {
        float progress = Singleton<UM_GameServiceManager>.Instance.GetAchievementProgress(acMap[(int)a]);
        if(log)
        {
            Debug.Log("<color=yellow>IsAchievementUnlocked?: " + a.ToString() + " Progress: " + progress + "% - " + (progress >= 100f ) + " </color>");
        }
        return progress >= 100f;
    }

    public void ShowAchievementsUI()
    {
        Singleton<UM_GameServiceManager>.Instance.ShowAchievementsUI();
    }

    void OnAchievementsLoaded(UM_Result result)
    {
        if (log)
        {
            Debug.Log("OnAchievementsLoaded - result: " + result.IsSucceeded + " - " + (result.IsSucceeded ? string.Empty : result.Error.Description));
        }
        if (result.IsSucceeded && GSManager_AchievementDataChanged != null)
        {
            GSManager_AchievementDataChanged();
        }
    }

    void OnAchievementDataChanged()
    {
        RefreshUnlockedAchievements();
    }

    void OnLevelExpired()
    {
        UpdateIncrementalAchievements();
    }

    /// <summary>
    /// Makes one progress query per achievement, 16 in total, each going through
    /// IsAchievementUnlocked.
    /// </summary>
    void RefreshUnlockedAchievements()
    {
        for(int i = 0; i < acUnlocked.Length; i++)
        {
            acUnlocked[i] = IsAchievementUnlocked((Achievement)i);
        }
    }
#endregion

#region Network state tracking
    public enum NetworkState
    {
        Disconnected,
        Connected,
    };

    /// <summary>
    /// Holds a network state and the Time.realtimeSinceStartup value when it was recorded, so two
    /// sources can be compared by recency.
    /// </summary>
    struct NetworkStateTimeStamp
    {
        public NetworkState state;
        public float time;
    };

    /// <summary>
    /// Tested comes from ping results and implied from successful service traffic. Both start at
    /// time 0 with Disconnected, the first member of the enum.
    /// </summary>
    NetworkStateTimeStamp _networkStateTested;
    NetworkStateTimeStamp _networkStateImplied;
    /// <summary>
    /// Seconds the ping worker waits before recording the network as disconnected.
    /// </summary>
    const float pingTimeout = 5f;
    public string pingAddress = "8.8.8.8";

    /// <summary>
    /// Successful leaderboard data or score submits mark the network as connected without a ping.
    /// Any connection-state change starts a ping test.
    /// </summary>
    void InitNetworkStateTracking()
    {
        System.Action setNetStateGood = () =>
        {
           RecordNetworkState(true, false);
        };

        GSManager_LeaderboardDataChanged += setNetStateGood;
        GSManager_PlayerScoreSubmitSuccess += setNetStateGood;

        System.Action checkForNet = () =>
        {
            TestNetworkConnection();
        };

        GSManager_ConnectionStateChanged += checkForNet;
    }

    NetworkState GetNetworkState()
    {
        // Ties go to the implied state, so before any observation both times are 0 and the result
        // is Disconnected.
        if(_networkStateTested.time > _networkStateImplied.time)
        {
            return _networkStateTested.state;
        }
        else
        {
            return _networkStateImplied.state;
        }
    }

    void RecordNetworkState(bool isConnected, bool actualTest)
    {
        NetworkStateTimeStamp ts;
        ts = new NetworkStateTimeStamp();
        ts.time = Time.realtimeSinceStartup;
        ts.state = isConnected == false ? NetworkState.Disconnected : NetworkState.Connected;

        if(actualTest)
        {
            _networkStateTested = ts;
        }
        else
        {
            _networkStateImplied = ts;
        }
    }

    bool networkTestInProgress = false;
    /// <summary>
    /// The in-progress flag keeps only one ping worker running; requests made while one runs are
    /// dropped rather than queued.
    /// </summary>
    void TestNetworkConnection()
    {
        if(networkTestInProgress == false)
        {
            StartCoroutine(TestNetworkConnectionWorker());
        }
    }

    IEnumerator TestNetworkConnectionWorker()
    {
        networkTestInProgress = true;
        Ping ping = new Ping(pingAddress);

        bool success = false;
       // now wait for a response
        float time = 0f;
        float step = 0.5f;
        // Polls every 0.5 real seconds, so up to 10 checks happen before the 5-second timeout.
        // Real time is used so a paused Time.timeScale does not stall the test.
        while (true)
        {
            yield return new WaitForSecondsRealtime(step);
            time += step;

            // Completion within the timeout is treated as connected; the ping time itself is not
            // checked.
            if (ping.isDone)
            {
                //Response.

                success = true;
                break;
            }
            else if(time >= pingTimeout)
            {
                break;
            }
        }

        RecordNetworkState(success, true);
        networkTestInProgress = false;
    }
#endregion

#region Debug Methods
    /// <summary>
    /// Only resets achievements on the service; acUnlocked is refreshed only when
    /// GSManager_AchievementDataChanged fires.
    /// </summary>
    public void DEBUG_ResetAchievements()
    {
        Singleton<UM_GameServiceManager>.Instance.ResetAchievements();

    }
#endregion
}
