// The game's own StoryManager, re-created from its callers in src/ (not the original source).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Story progress: chapter, quiz completion and coins (kept in PlayerData), the challenge-id range
// of each chapter, completion counts per chapter, coin awards, and the move to the next chapter
// when the last challenge of the current one is completed.
public class StoryManager : MonoBehaviour
{
    // Order matters: callers compare chapters with < and >= and cast them to int.
    public enum Chapter { NONE, Tutorial, Intro, Expansion, Quarantine, SystemFailure, Epilogue }

    // Indices into StoryInfo.quizCompletion (quizzes 1 to 3).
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

    // One row per Chapter value: the first and the last challenge id of the chapter, as laid out in
    // Google2u.Challenges. Row 0 (NONE) holds no challenge.
    public int[,] ChapterBounds = { { -1, -1 }, { 0, 5 }, { 6, 16 }, { 17, 38 }, { 39, 39 }, { 40, 40 }, { 41, 41 } };

    // Counts kept from the last recalculation until forceRecalc is passed, so cues after the
    // selection still see the state from when the challenge was selected.
    readonly Dictionary<Chapter, int> completedMother = new Dictionary<Chapter, int>();
    readonly Dictionary<Chapter, int> completedRogue = new Dictionary<Chapter, int>();
    readonly Dictionary<int, bool> challengeCompletion = new Dictionary<int, bool>();

    void Awake()
    {
        instance = this;
        PlayerData.Event_PlayerData_PlayerCompletedChallenge += OnChallengeCompleted;
    }

    void OnDestroy()
    {
        PlayerData.Event_PlayerData_PlayerCompletedChallenge -= OnChallengeCompleted;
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

    // Completing the last challenge of the current chapter opens the next one.
    void OnChallengeCompleted(int id)
    {
        StoryInfo info = GetStoryInfo();
        if (info.chapter >= Chapter.Epilogue || id != ChapterBounds[(int)info.chapter, 1]) return;
        info.chapter++;
        PlayerData.instance.SetStoryData(info);
        if (Event_StoryManager_ChapterChange != null) Event_StoryManager_ChapterChange(info.chapter);
    }

    // The main story ends with the move to the Epilogue.
    public bool IsStoryCompleted()
    {
        return GetStoryInfo().chapter >= Chapter.Epilogue;
    }

    public Chapter GetChapterOfChallengeID(int id)
    {
        for (int c = 1; c < ChapterBounds.GetLength(0); c++)
        {
            if (id >= ChapterBounds[c, 0] && id <= ChapterBounds[c, 1]) return (Chapter)c;
        }
        return Chapter.NONE;
    }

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

    int CountCompleted(Chapter c, bool rogue, bool mother)
    {
        int n = 0;
        for (int id = ChapterBounds[(int)c, 0]; id >= 0 && id <= ChapterBounds[(int)c, 1]; id++)
        {
            bool isRogue = GameManager.instance.challenges.Rows[id]._RogueMode > -1;
            if ((isRogue ? rogue : mother) && PlayerData.instance.GetChallengeDataRecord(id).isComplete) n++;
        }
        return n;
    }
}
