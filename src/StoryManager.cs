// The game's own StoryManager, re-created from its callers in src/ (not the original source).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Story progress: chapter, quiz completion and coins (kept in PlayerData), the challenge-id
/// range of each chapter, and completion counts per chapter.
/// </summary>
public class StoryManager : MonoBehaviour
{
    /// <summary>Order matters: code compares chapters with &lt; and &gt;= and casts them to int.</summary>
    public enum Chapter { NONE, Tutorial, Intro, Expansion, Quarantine, SystemFailure, Epilogue }

    /// <summary>Indices into StoryInfo.quizCompletion (quizzes 1 to 3).</summary>
    public enum EndSequenceType { NONE, boolQuiz_XOR_AND, boolQuiz_MULTI_NOT, boolQuiz_MULTI_OR }

    public struct StoryInfo
    {
        public Chapter chapter;
        public BitArray quizCompletion;
        public int coins;
    }

    public static StoryManager instance { get; private set; }

    public static event Action<Chapter> Event_StoryManager_ChapterChange;
    public static event Action<int> Event_StoryManager_NewCoinTotal;

    /// <summary>
    /// One row per Chapter value: column 0 is the first challenge id of the chapter, column 1 the
    /// last. Row 0 (NONE) is a placeholder.
    /// </summary>
    public int[,] ChapterBounds = new int[7, 2];

    readonly Dictionary<Chapter, int> completedMother = new Dictionary<Chapter, int>();
    readonly Dictionary<Chapter, int> completedRogue = new Dictionary<Chapter, int>();
    readonly Dictionary<int, bool> challengeCompletion = new Dictionary<int, bool>();

    void Awake()
    {
        instance = this;
    }

    public StoryInfo GetStoryInfo()
    {
        return PlayerData.instance.GetStoryData();
    }

    public void AwardCoins(int coins)
    {
        StoryInfo info = GetStoryInfo();
        info.coins += coins;
        PlayerData.instance.SetStoryData(info);
        if (Event_StoryManager_NewCoinTotal != null) Event_StoryManager_NewCoinTotal(info.coins);
    }

    public Chapter GetChapterOfChallengeID(int id)
    {
        for (int c = 1; c < ChapterBounds.GetLength(0); c++)
        {
            if (id >= ChapterBounds[c, 0] && id <= ChapterBounds[c, 1]) return (Chapter)c;
        }
        return Chapter.NONE;
    }

    /// <summary>
    /// The counts below are kept from the last recalculation until forceRecalc is passed, so
    /// cues after the selection still see the state from when the challenge was selected.
    /// </summary>
    public int GetCompletedMotherChallengesInChapter(Chapter c, bool forceRecalc)
    {
        if (forceRecalc || !completedMother.ContainsKey(c)) completedMother[c] = CountCompleted(c, false, true);
        return completedMother[c];
    }

    public int GetCompletedRogueChallengesInChapter(Chapter c, bool forceRecalc)
    {
        if (forceRecalc || !completedRogue.ContainsKey(c)) completedRogue[c] = CountCompleted(c, true, false);
        return completedRogue[c];
    }

    public bool GetCurrentChallengeCompletion(int id, bool forceRecalc)
    {
        if (forceRecalc || !challengeCompletion.ContainsKey(id)) challengeCompletion[id] = PlayerData.instance.GetChallengeDataRecord(id).isComplete;
        return challengeCompletion[id];
    }

    public int GetCompletedChallengesInChapter(Chapter c)
    {
        return CountCompleted(c, true, true);
    }

    public bool IsStoryCompleted()
    {
        throw new NotImplementedException();
    }

    int CountCompleted(Chapter c, bool rogue, bool mother)
    {
        int n = 0;
        for (int id = ChapterBounds[(int)c, 0]; id <= ChapterBounds[(int)c, 1]; id++)
        {
            bool isRogue = GameManager.instance.challenges.Rows[id]._RogueMode > -1;
            if ((isRogue ? rogue : mother) && PlayerData.instance.GetChallengeDataRecord(id).isComplete) n++;
        }
        return n;
    }
}
