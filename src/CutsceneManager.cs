/*
 * Decides which scripted dialogue scenes play when the game raises a cue, builds each scene, and
 * remembers which ones may not repeat. OnCutsceneCue turns a cue and an optional challenge ID into
 * a series of candidate scene names, such as challenge-numbered, chapter-end, progress-count,
 * threshold, quiz, leaderboard and tutorial names. It hands each name to Play in turn and waits
 * for each scene to finish. Play looks the name up in the cutscenes table, which applies the
 * replay rules; if the name is not in the table, Play looks for a private static factory method
 * with that name through reflection, and a name that matches nothing is skipped. Factories build a
 * Cutscene from a default one-actor layout and a list of localization keys, then adjust single
 * actions by index. Replay flags are loaded from PlayerData in Start and written back, indexed by
 * table position, after each tracked scene plays.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Reflection;
using CUL.UI;


/// <summary>
/// Singleton component reached through instance. The static factories that award coins also go
/// through instance, so this component must have woken before any of those factories run.
/// </summary>
public class CutsceneManager : MonoBehaviour
{
    #region Types

    /// <summary>
    /// Game events that ask for cutscenes. A member's name is also spliced into generated scene
    /// names: cue Challenge_Intro with arg 5 asks for C05_Challenge_Intro. Renaming a member
    /// therefore changes which factories match.
    /// </summary>
    public enum CutsceneCue
    {
        GalaxyUI_OnSelection,           // Selection of player objective
        GalaxyUI_OnPopup,               // Popup that shows up after selecting player objective
        GalaxyUI_OnEnter,               // Entering a level after selecting player objective
        Challenge_Intro,                // Level cinematic
        Challenge_Success,              // Level success
        Challenge_Outro,                // Level ending (pre-transition to galaxy map)
        GalaxyUI_OnReturn,              // Should appear after Challenge_Outro
        GalaxyUI_OnCompleted,           // Fires when completing a level for the first time
        GalaxyUI_OnRefreshChallenges,   // Fires when unlocking a level for the first time.
        GalaxyUI_UnlockLineImpeded,     // Cut scene when pressing R button before connecting the next line in a chapter when there are negative line landmarks
        GalaxyUI_BeforePlayerControl    // Tutorial Mode
    };

    /// <summary>
    /// Always plays on every request. OncePerSession plays once until the data is next loaded.
    /// Never plays once for good, because its played flag survives reloads through the saved bit
    /// array.
    /// </summary>
    enum CutsceneReplayMode
    {
        Always,
        OncePerSession,
        Never
    };

    /// <summary>
    /// Pairs a factory delegate with its replay rule and a played flag. Only scenes listed in the
    /// cutscenes table get this gating and get saved.
    /// </summary>
    class CutsceneInfo
    {
        public Func<Cutscene> method;
        public CutsceneReplayMode replayMode;
        /// <summary>
        /// Starts false, is restored from save by InitPlayed and is latched by SetPlayed. An Always
        /// entry has it reset to false on every play.
        /// </summary>
        private bool _played = false;

        public CutsceneInfo(Func<Cutscene> method, CutsceneReplayMode replayMode = CutsceneReplayMode.Always)
        {
            this.method = method;
            this.replayMode = replayMode;
        }

        /// <summary>
        /// Restores the saved flag without looking at replayMode. OncePerSession entries are always
        /// saved as playable, so after a reload they come back false and can play again.
        /// </summary>
        public void InitPlayed(bool newPlayed)
        {
            _played = newPlayed;
        }

        /// <summary>
        /// Called after a tracked scene finishes. Always clears the flag so CanPlayNow stays true,
        /// while the other two modes latch it.
        /// </summary>
        public void SetPlayed()
        {
            switch (replayMode)
            {
                case CutsceneReplayMode.Always:
                    _played = false;
                    break;
                case CutsceneReplayMode.Never:
                case CutsceneReplayMode.OncePerSession:
                    _played = true;
                    break;
            }
        }

        /// <summary>
        /// Gate used by Play: a OncePerSession or Never entry refuses once it has been latched in
        /// this session or restored as played.
        /// </summary>
        public bool CanPlayNow()
        {
            switch (replayMode)
            {
                case CutsceneReplayMode.Never:
                case CutsceneReplayMode.OncePerSession:
                    return !_played;
            }

            // If the cutscene replay mode is always it is possible to play it right now.
            return true;
        }

        /// <summary>
        /// Decides what gets saved. Only a latched Never entry returns false, so only those entries
        /// load back as played in a later session.
        /// </summary>
        public bool CanPlayNextSession()
        {
            switch (replayMode)
            {

                case CutsceneReplayMode.Never:
                    return !_played;

            }

            // If the cutscene replay mode is always or session it can play again next session.
            return true;
        }
    }

    #endregion


    // Instance
    private static CutsceneManager _instance;
    /// <summary>
    /// Set in Awake; it is null until a CutsceneManager component has woken.
    /// </summary>
    public static CutsceneManager instance { get { return _instance; } }

    /// <summary>
    /// Looked up in Start from the navigation controller's cached views under the key CutsceneUI.
    /// </summary>
    private CUL.UI.UIView cutsceneUI;
    /// <summary>
    /// Runs each built Cutscene in Play; it is null until Start has run.
    /// </summary>
    private CutsceneUIController cutsceneUIController;

    /// <summary>
    /// An entry's array position is its bit index in the saved replay data. Inserting, removing or
    /// reordering entries shifts which saved flag each scene receives, so entries should only be
    /// appended. Scenes not listed here can still play through reflection, but they are never gated
    /// or saved. Lookup matches by the factory method's name.
    /// </summary>
    private CutsceneInfo[] cutscenes = new CutsceneInfo[] {
        // Tutorial
        new CutsceneInfo(C01_Challenge_Outro, CutsceneReplayMode.Never),
        new CutsceneInfo(C02_Challenge_Outro, CutsceneReplayMode.Never),
        new CutsceneInfo(C03_Challenge_Outro, CutsceneReplayMode.Never),
        new CutsceneInfo(C04_Challenge_Outro, CutsceneReplayMode.Never),
        new CutsceneInfo(C05_Challenge_Outro, CutsceneReplayMode.Never),
        new CutsceneInfo(ChTut_Welcome, CutsceneReplayMode.Never),
        new CutsceneInfo(C05_GalaxyUI_UnlockLineImpeded, CutsceneReplayMode.OncePerSession),
        new CutsceneInfo(ChTut_End, CutsceneReplayMode.Never),
        new CutsceneInfo(ChTut_LvlUnlock, CutsceneReplayMode.Never),

        // Introduction
        new CutsceneInfo(C16_GalaxyUI_UnlockLineImpeded, CutsceneReplayMode.OncePerSession),
        new CutsceneInfo(ChInt_End, CutsceneReplayMode.Never),
        new CutsceneInfo(ChInt_LvlUnlock, CutsceneReplayMode.Never),
        new CutsceneInfo(ChInt_M02_Challenge_Outro, CutsceneReplayMode.Never),
        new CutsceneInfo(ChInt_M02_GalaxyUI_OnCompleted, CutsceneReplayMode.Never),
        new CutsceneInfo(ChInt_MChat3, CutsceneReplayMode.Never),
        new CutsceneInfo(ChInt_MChat4, CutsceneReplayMode.Never),
        new CutsceneInfo(ChInt_MChat5, CutsceneReplayMode.Never),

        // Expansion
        new CutsceneInfo(ChExp_RogueIntro, CutsceneReplayMode.Never),
        new CutsceneInfo(C25_GalaxyUI_UnlockLineImpeded, CutsceneReplayMode.OncePerSession),
        new CutsceneInfo(C25_GalaxyUI_OnCompleted, CutsceneReplayMode.Never),
        new CutsceneInfo(C25_GalaxyUI_OnRefreshChallenges, CutsceneReplayMode.Never),
        new CutsceneInfo(C86_GalaxyUI_UnlockLineImpeded, CutsceneReplayMode.Never),
        new CutsceneInfo(ChExp_End, CutsceneReplayMode.Never),
        new CutsceneInfo(ChExp_MChat1, CutsceneReplayMode.Never),
        new CutsceneInfo(ChExp_MChat2, CutsceneReplayMode.Never),
        new CutsceneInfo(ChExp_MChat3, CutsceneReplayMode.Never),
        new CutsceneInfo(ChExp_MChat4, CutsceneReplayMode.Never),
        new CutsceneInfo(ChExp_MChat5, CutsceneReplayMode.Never),
        new CutsceneInfo(ChExp_MChat6, CutsceneReplayMode.Never),
        new CutsceneInfo(ChExp_MChat7, CutsceneReplayMode.Never),
        new CutsceneInfo(ChExp_R01_GalaxyUI_OnReturn, CutsceneReplayMode.Never),
        new CutsceneInfo(ChExp_R02_GalaxyUI_OnReturn, CutsceneReplayMode.Never),
        new CutsceneInfo(ChExp_R03_GalaxyUI_OnReturn, CutsceneReplayMode.Never),
        new CutsceneInfo(ChExp_R04_GalaxyUI_OnReturn, CutsceneReplayMode.Never),
        new CutsceneInfo(ChExp_R05_GalaxyUI_OnReturn, CutsceneReplayMode.Never),

        // Quarantine
        new CutsceneInfo(ChQua_Welcome, CutsceneReplayMode.Never),

        // Systems
        new CutsceneInfo(ChSys_Welcome, CutsceneReplayMode.Never),

        new CutsceneInfo(RogueHackIntro, CutsceneReplayMode.Never),
        new CutsceneInfo(RogueHackIntro2, CutsceneReplayMode.Never),
        new CutsceneInfo(RogueHackOutro, CutsceneReplayMode.Never),
        new CutsceneInfo(Quiz3OutroExtra, CutsceneReplayMode.Never),

        new CutsceneInfo(LeaderboardIntro, CutsceneReplayMode.Never),
        new CutsceneInfo(QuitLevelTutorial, CutsceneReplayMode.Never),
        new CutsceneInfo(UnlockLineTutorial, CutsceneReplayMode.Never),
        new CutsceneInfo(FirstTalkNode, CutsceneReplayMode.Never),
        new CutsceneInfo(FirstFileCollected, CutsceneReplayMode.Never),
        new CutsceneInfo(BoostTutorial, CutsceneReplayMode.Never),
        new CutsceneInfo(NoThrustTutorial, CutsceneReplayMode.Never),
    };


    /// <summary>
    /// A second instance only logs an error and then replaces the first one, so the last component
    /// to wake becomes instance.
    /// </summary>
    void Awake()
    {
        if(_instance != null)
        {
            Debug.LogError("there's more than one instance of this singleton!!");
        }

        _instance = this;
    }

    /// <summary>
    /// Start runs after every Awake, so the navigation controller must by then hold the CutsceneUI
    /// view. Replay flags load here, which means any cue handled before Start treats every tracked
    /// scene as unplayed.
    /// </summary>
    void Start()
    {
        cutsceneUI = CUL.UI.UINavigationController.Instance.CachedUIViews["CutsceneUI"];
        cutsceneUIController = cutsceneUI.GetComponent<CutsceneUIController>();
        GetCutscenePlayerData();
    }

    /// <summary>
    /// Coroutine that callers drive with yield return. arg is a challenge ID, and -1 means there is
    /// none. The checks run top to bottom and one cue can play several scenes, each waiting for the
    /// previous one. Many generated names have neither a table entry nor a factory and are skipped
    /// by Play.
    /// </summary>
    public IEnumerator OnCutsceneCue(CutsceneCue cue, int arg = -1)
    {
        if (GameManager.instance.verboseLogCutscenes)
        {
            Debug.Log("Cutscene cue: " + cue + (arg == -1 ? string.Empty : " Arg: " + arg));
        }

        if (arg >= 0)
        {
            // Challenge-specific scene. The name is C, the ID padded to at least two digits, an
            // underscore and the cue name: arg 3 with Challenge_Outro gives C03_Challenge_Outro.
            // An ID of 100 or more gives three digits.
            yield return StartCoroutine(Play("C" + arg.ToString("00") + '_' + cue));
        }

        // Current story state. Its chapter selects the welcome prefix, gates the progress block,
        // picks the threshold set and drives the tutorial checks below.
        StoryManager.StoryInfo storyInfo = StoryManager.instance.GetStoryInfo();

        // Indexed by the integer value of StoryManager.Chapter, so the order must match that enum,
        // and the array needs at least as many entries as the enum has names. Index 0 has the
        // prefix NONE_.
        string[] chapterPrefixes = {
            "NONE_",
            "ChTut_",
            "ChInt_",
            "ChExp_",
            "ChQua_",
            "ChSys_",
            "ChEpi_"
        };

        if (arg >= 0)
        {
            // Scans every chapter and compares arg with that chapter's last challenge ID,
            // ChapterBounds[i, 1]. The continue statements only move on to the next chapter, so a
            // match does not end the scan. Example: if chapter index 2 ends at arg and the cue is
            // GalaxyUI_OnCompleted, ChInt_End plays.
            for (int i = 0; i < Enum.GetNames(typeof(StoryManager.Chapter)).Length; i++)
            {
                if (arg == StoryManager.instance.ChapterBounds[i, 1])
                {
                    // Last challenge of a chapter
                    if (cue == CutsceneCue.GalaxyUI_OnCompleted)
                    {
                        yield return StartCoroutine(Play(chapterPrefixes[i] + "End"));
                        continue;
                    }
                    else if (cue == CutsceneCue.GalaxyUI_OnRefreshChallenges)
                    {
                        yield return StartCoroutine(Play(chapterPrefixes[i] + "LvlUnlock"));
                        continue;
                    }
                    else if (cue == CutsceneCue.GalaxyUI_OnPopup)
                    {
                        yield return StartCoroutine(Play(chapterPrefixes[i] + "ObjReached"));
                        continue;
                    }
                }
            }
        }

        if (cue == CutsceneCue.GalaxyUI_BeforePlayerControl)
        {
            // Plays whatever the arg is. Chapter index 1 gives ChTut_Welcome, and index 5 gives
            // ChSys_Welcome.
            yield return StartCoroutine(Play(chapterPrefixes[(int)storyInfo.chapter] + "Welcome"));
        }

        // Progress-based scenes only run from chapter index 2 onward, only when a challenge ID is
        // given, and never for the impeded unlock-line cue.
        if (((int)storyInfo.chapter >= 2 && arg > -1) && cue != CutsceneCue.GalaxyUI_UnlockLineImpeded)
        {
            // Chapter that owns the challenge. It can differ from storyInfo.chapter when the
            // player replays an earlier chapter's challenge, and it decides the prefix and the
            // quiz block.
            StoryManager.Chapter chapterContext = StoryManager.instance.GetChapterOfChallengeID(arg);

            // Fraction that is compared with the thresholds below. It comes from PlayerData's
            // unlock-line info, not from chapterContext.
            float chapterProgress = PlayerData.instance.GetUnlockLineInfo().progressChapter;
            // Only the selection cue passes true to the StoryManager count queries; every other
            // cue passes false.
            bool forceRecalc = cue == CutsceneCue.GalaxyUI_OnSelection;
            int completeMotherChallenges = StoryManager.instance.GetCompletedMotherChallengesInChapter(chapterContext, forceRecalc);
            int completeRogueChallenges = StoryManager.instance.GetCompletedRogueChallengesInChapter(chapterContext, forceRecalc);
            // If this challenge is already complete, all progress, threshold and quiz scenes below
            // are skipped for it.
            bool challengeComplete = StoryManager.instance.GetCurrentChallengeCompletion(arg, forceRecalc);

            // A _RogueMode value above -1 marks a rogue challenge. That choice selects the R
            // counter instead of the M counter and tightens the threshold test. arg is used
            // directly as a row index.
            bool rogueChallenge = GameManager.instance.challenges.Rows[arg]._RogueMode > -1;


            if (
                !challengeComplete)
            {
                if (!rogueChallenge)
                {
                    // The name is the chapter prefix, M, the count of completed mother challenges
                    // as two digits, an underscore and the cue. In chapter index 2, with two
                    // completed and cue Challenge_Outro, this gives ChInt_M02_Challenge_Outro,
                    // which is a tracked entry.
                    yield return StartCoroutine(Play(chapterPrefixes[(int)chapterContext] + 'M' + completeMotherChallenges.ToString("00") + '_' + cue));
                }
                else
                {
                    // Rogue variant of the progress name: chapter index 3, one completed rogue
                    // challenge and cue GalaxyUI_OnReturn give ChExp_R01_GalaxyUI_OnReturn.
                    yield return StartCoroutine(Play(chapterPrefixes[(int)chapterContext] + 'R' + completeRogueChallenges.ToString("00") + '_' + cue));
                }

                if (cue == CutsceneCue.GalaxyUI_OnCompleted)
                {
                    // Thresholds are listed highest first, and the loop has no break. Every
                    // threshold that the progress exceeds therefore requests its scene in
                    // descending order, and each scene's Never entry keeps it to one showing. The
                    // set is chosen by storyInfo.chapter, not by chapterContext.
                    List<KeyValuePair<string, float>> thresholds = new List<KeyValuePair<string, float>>();

                    if (storyInfo.chapter == StoryManager.Chapter.Intro)
                    {
                        thresholds.Add(new KeyValuePair<string, float>("ChInt_MChat5", 0.88f));
                        thresholds.Add(new KeyValuePair<string, float>("ChInt_MChat4", 0.71f));
                        thresholds.Add(new KeyValuePair<string, float>("ChInt_MChat3", 0.54f));
                    }
                    else if (storyInfo.chapter == StoryManager.Chapter.Expansion)
                    {
                        thresholds.Add(new KeyValuePair<string, float>("ChExp_MChat7", 0.90f));
                        thresholds.Add(new KeyValuePair<string, float>("ChExp_MChat6", 0.78f));
                        thresholds.Add(new KeyValuePair<string, float>("ChExp_MChat5", 0.66f));
                        thresholds.Add(new KeyValuePair<string, float>("ChExp_MChat4", 0.54f));
                        thresholds.Add(new KeyValuePair<string, float>("ChExp_MChat3", 0.36f));
                        thresholds.Add(new KeyValuePair<string, float>("ChExp_MChat2", 0.20f));
                        thresholds.Add(new KeyValuePair<string, float>("ChExp_MChat1", 0.10f));
                    }

                    foreach (KeyValuePair<string, float> t in thresholds)
                    {
                        // The progress must be strictly above the threshold. A rogue challenge
                        // also needs a margin above 0.04. Example in Intro with progress 0.56: a
                        // mother challenge passes 0.54, but for a rogue challenge 0.56 - 0.54 =
                        // 0.02 fails, so ChInt_MChat3 waits.
                        if (chapterProgress > t.Value && (!rogueChallenge || chapterProgress - t.Value > 0.04f))
                        {
                            yield return StartCoroutine(Play(t.Key));
                        }
                    }
                }
                
                

                // Quizzes run only for mother challenges whose own chapter is Expansion and only
                // on Challenge_Intro. Each quiz needs its bit in quizCompletion still clear and
                // enough completed mother challenges: 1, 3 and 5 for quizzes 1 to 3.
                if (chapterContext == StoryManager.Chapter.Expansion && !rogueChallenge)
                {
                    // Bit n set means quiz n is done; bit 0 is not read here.
                    System.Collections.BitArray quizCompletion = StoryManager.instance.GetStoryInfo().quizCompletion;
                    // The checks are independent. With three mother challenges complete and no
                    // quiz done, quizzes 1 and 2 run back to back on the same intro cue.
                    if (cue == CutsceneCue.Challenge_Intro && !quizCompletion.Get(1) && completeMotherChallenges >= 1)
                        yield return StartCoroutine(RunQuiz("Quiz1Intro", 1, "Quiz1Outro"));

                    if (cue == CutsceneCue.Challenge_Intro && !quizCompletion.Get(2) && completeMotherChallenges >= 3)
                        yield return StartCoroutine(RunQuiz("Quiz2Intro", 2, "Quiz2Outro"));

                    if (cue == CutsceneCue.Challenge_Intro && !quizCompletion.Get(3) && completeMotherChallenges >= 5)
                        yield return StartCoroutine(RunQuiz("Quiz3Intro", 3, "Quiz3Outro"));

                    // The extra outro needs quiz 3 done and at least four mother challenges
                    // complete. Its Never entry keeps it to one showing.
                    if (cue == CutsceneCue.Challenge_Outro && quizCompletion.Get(3) && completeMotherChallenges >= 4)
                        yield return StartCoroutine(Play("Quiz3OutroExtra"));
                }

            }
        }

        // Requests the leaderboard explanation on the popup for any challenge whose _Leaderboard
        // column is 0 or more, whether or not the challenge is complete.
        if (arg >= 0 && cue == CutsceneCue.GalaxyUI_OnPopup)
        {
            if (GameManager.instance.challenges.Rows[arg]._Leaderboard >= 0)
            {
                yield return StartCoroutine(Play("LeaderboardIntro"));
            }
        }

        // Requests the unlock-line tutorial in the Intro chapter once at least two of its
        // challenges are complete. This count call passes no forceRecalc flag.
        if(storyInfo.chapter == StoryManager.Chapter.Intro
            && cue == CutsceneCue.GalaxyUI_BeforePlayerControl
            && StoryManager.instance.GetCompletedChallengesInChapter(storyInfo.chapter) >= 2
            )
        {
            yield return StartCoroutine(Play("UnlockLineTutorial"));
        }

        // Every Expansion selection cue requests the rogue intro, and its Never entry limits it to
        // one showing.
        if(storyInfo.chapter == StoryManager.Chapter.Expansion
            && cue == CutsceneCue.GalaxyUI_OnSelection
            )
        {
            yield return StartCoroutine(Play("ChExp_RogueIntro"));
        }
    }

    /// <summary>
    /// Public entry for playing one scene by factory name. It goes through the same replay gating
    /// and saving as scenes requested by cues.
    /// </summary>
    public IEnumerator ForceCutscene(string name)
    {
        yield return StartCoroutine(Play(name));
    }

    // Name is the name of a factory method returning a Cutscene instance
    IEnumerator Play(string name)
    {
        // A null or empty name ends the coroutine at once, with nothing played or saved.
        if(name == null || name == string.Empty)
            yield break;

        // A tracked name gets replay gating. An untracked name logs when verbose logging is on and
        // falls through to reflection.
        CutsceneInfo ci = GetCutsceneByName(name);

        if (ci == null)
        {
            if (GameManager.instance.verboseLogCutscenes)
            {
                Debug.Log("Playing untracked cutscene: <color=yellow>" + name + "</color>");
            }
        }
        else if(!ci.CanPlayNow())
        {
            if (GameManager.instance.verboseLogCutscenes)
            {
                Debug.Log("Skipping cutscene: <color=yellow>" + name + "</color>");
            }
            // A latched entry returns before its factory runs, so no Cutscene is built and no data
            // is saved.
            yield break;
        }       



        Cutscene cutscene = null;

        // A tracked entry's delegate is called directly, with no reflection.
        if (ci != null)
        {
            cutscene = ci.method();
        }
        else if(cutscene == null)
        {
            // Try to get the function
            Type type = this.GetType();
            // Only private static methods on this class match, and only by exact name. Every Talk_
            // and File_ factory is absent from the table and can only be reached through this
            // lookup.
            MethodInfo methodInfo = type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);

            if (methodInfo == null)
            {
                if (GameManager.instance.verboseLogCutscenes)
                {
                    Debug.LogWarning("Warning: No cutscene factory method found. <color=yellow>" + name + "</color>");
                }

                yield break;
            }

            // Invoke passes no arguments, so the matched method must take none. The result is cast
            // to Cutscene, which throws if the method returns some other type.
            cutscene = (Cutscene)methodInfo.Invoke(this, null);
        }

        // Covers a factory that returns null. Whether the scene is tracked or not, nothing plays
        // and no flag is set.
        if (cutscene == null)
        {
            if (GameManager.instance.verboseLogCutscenes)
            {
                Debug.LogWarning("Warning: Cutscene factory method returned null cutscene. <color=yellow>" + name + "</color>");
            }

            yield break;
        }

        if (GameManager.instance.verboseLogCutscenes)
        {
            Debug.Log("Playing cutscene:  <color=yellow>" + name + "</color>");
        }

        // Play the cutscene
        yield return StartCoroutine(cutsceneUIController.StartCutscene(cutscene));

        // Flags change and are saved only after the controller's coroutine has finished, so a
        // scene whose coroutine stops earlier stays playable. Each save rewrites the whole table.
        if(ci != null)
        {
            ci.SetPlayed();
            SetCutscenePlayedData();
        }
    }

    #region Cutscene Factory Methods

    #region Tutorial

    static Cutscene Tutorial_FindExit()
    {
        // Factories reach into events[n] and actions[i] by position. Each adjustment needs the
        // dialogue built from the key to have that many events and actions, or the index throws.
        // An event that is not an ActionDialogue makes the as cast yield null.
        Cutscene c = MotherCutsceneDefault("Tutorial_FindExit_00");

        ((c.events[0] as Cutscene.ActionDialogue).actions[0]).delayBefore = 0.3f;
        
        return c;
    }

    static Cutscene Tutorial_FindExit2()
    {
        Cutscene c = MotherCutsceneDefault("Tutorial_FindExit2_00");

        ((c.events[0] as Cutscene.ActionDialogue).actions[0]).delayBefore = 0.5f;

        return c;
    }

    static Cutscene Tutorial_FindExit3()
    {
        Cutscene c = MotherCutsceneDefault("Tutorial_FindExit3_00");

        ((c.events[0] as Cutscene.ActionDialogue).actions[0]).delayBefore = 0.4f;

        return c;
    }

    static Cutscene Tutorial_FindExit4()
    {
        Cutscene c = MotherCutsceneDefault("Tutorial_FindExit4_00");

        ((c.events[0] as Cutscene.ActionDialogue).actions[0]).delayBefore = 0.3f;

        return c;
    }

    static Cutscene Tutorial_Complete()
    {
        Cutscene c = MotherCutsceneDefault("Tutorial_Complete_00");


        return c;
    }

    /// <summary>
    /// Not in the table, so it plays every time it is requested. It is requested through the
    /// numbered name built from cue Challenge_Intro with arg 1.
    /// </summary>
    static Cutscene C01_Challenge_Intro()
    {
        Cutscene c = MotherCutsceneDefault("Tutorial1Intro_00");

        (c.events[0] as Cutscene.ActionDialogue).actions[2].expression = Cutscene.ActorExpression.Happy;
        

        return c;
    }

    static Cutscene C01_Challenge_Outro()
    {
        Cutscene c = MotherCutsceneDefault("Tutorial1Outro_00");

        (c.events[0] as Cutscene.ActionDialogue).actions[1].expression = Cutscene.ActorExpression.Happy;

        return c;
    }

    static Cutscene C01_GalaxyUI_OnCompleted()
    {
        Cutscene c = MotherCutsceneDefault("Tutorial1OnCompleted_00");

        (c.events[0] as Cutscene.ActionDialogue).actions[3].delayBefore = 0.5f;
        (c.events[0] as Cutscene.ActionDialogue).actions[3].expression = Cutscene.ActorExpression.IdleThinking;

        return c;
    }



    static Cutscene C02_Challenge_Intro()
    {
        Cutscene c = MotherCutsceneDefault("Tutorial2Intro_00");

        return c;
    }

    static Cutscene C02_Challenge_Outro()
    {
        Cutscene c = MotherCutsceneDefault("Tutorial2Outro_00");

        return c;
    }

    static Cutscene C02_GalaxyUI_OnCompleted()
    {
        Cutscene c = MotherCutsceneDefault("Tutorial2OnCompleted_00");
        // Calling AwardCoinsAndDelay here only creates the iterator. The 50 coins are awarded when
        // the cutscene runs this callback, after the first dialogue.
        c.events.Add(new Cutscene.Callback(instance.AwardCoinsAndDelay(50, 1f)));
        // Second dialogue, built from another key and expanded into its numbered lines by
        // GetKeyList.
        Cutscene.ActionDialogue dialogue = new Cutscene.ActionDialogue(GetKeyList("Tutorial2OnCompleted2_00"), 0);
        dialogue.actions[0].expression = Cutscene.ActorExpression.Happy;
        c.events.Add(dialogue);
        // The last step sets the expression back to Idle after the Happy line and holds for 0.3 s.
        Cutscene.ActionElement idleElement = new Cutscene.ActionElement();
        idleElement.expression = Cutscene.ActorExpression.Idle;
        idleElement.delayAfter = 0.3f;
        Cutscene.Action idleAction = new Cutscene.Action();
        idleAction.actions.Add(idleElement);
        c.events.Add(idleAction);

        return c;
    }

    static Cutscene C03_Challenge_Intro()
    {
        Cutscene c = MotherCutsceneDefault("Tutorial3Intro_00");

        return c;
    }

    static Cutscene C03_Challenge_Outro()
    {
        Cutscene c = MotherCutsceneDefault("Tutorial3Outro_00");

        return c;
    }

    static Cutscene C03_GalaxyUI_OnReturn()
    {
        // The coin callback is appended after the dialogue event. setup.actors[0] sets the
        // expression the actor starts with.
        Cutscene c = MotherCutsceneDefaultCoins("Tutorial3OnReturn_00", 50);
        c.setup.actors[0].expression = Cutscene.ActorExpression.Happy;

        return c;
    }

    static Cutscene C04_Challenge_Intro()
    {
        Cutscene c = MotherCutsceneDefault("Tutorial4Intro_00");
        // The actor starts Happy through setup, and the second action switches it to Idle.
        c.setup.actors[0].expression = Cutscene.ActorExpression.Happy;
        (c.events[0] as Cutscene.ActionDialogue).actions[1].expression = Cutscene.ActorExpression.Idle;

        return c;
    }

    static Cutscene C04_Challenge_Outro()
    {
        Cutscene c = MotherCutsceneDefault("Tutorial4Outro_00");

        return c;
    }

    static Cutscene C05_Challenge_Intro()
    {
        Cutscene c = MotherCutsceneDefault("Tutorial5Intro_00");

        return c;
    }

    static Cutscene C05_Challenge_Outro()
    {
        Cutscene c = MotherCutsceneDefault("Tutorial5Outro_00");
        c.setup.actors[0].expression = Cutscene.ActorExpression.Happy;
        (c.events[0] as Cutscene.ActionDialogue).actions[0].gestureBefore = Cutscene.ActorGesture.Laugh;
        (c.events[0] as Cutscene.ActionDialogue).actions[1].expression = Cutscene.ActorExpression.Idle;

        return c;
    }

    static Cutscene ChTut_Welcome()
    {
        Cutscene c = MotherCutsceneDefault("ChTut_Welcome_00");

        return c;
    }

    // Impeded unlock line cutscene
    static Cutscene C05_GalaxyUI_UnlockLineImpeded()
    {
        // Tracked as OncePerSession, so it can show again after each reload. The progress block
        // excludes this cue, so it is only requested through the numbered path.
        Cutscene c = MotherCutsceneDefault("ChTut_Impeded_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[1].delayBefore = 0.25f;
        (c.events[0] as Cutscene.ActionDialogue).actions[1].gestureAfter = Cutscene.ActorGesture.Sigh;

        return c;
    }

    static Cutscene ChTut_End()
    {
        Cutscene c = MotherCutsceneDefault("ChTut_End_00");
        // An empty Action is inserted first. This pushes the dialogue to events[1], which is why
        // the two adjustments below address index 1.
        c.events.Insert(0, new Cutscene.Action());
        (c.events[1] as Cutscene.ActionDialogue).actions[0].gestureBefore = Cutscene.ActorGesture.Thinking;
        (c.events[1] as Cutscene.ActionDialogue).actions[0].expression = Cutscene.ActorExpression.Happy;
        return c;
    }

    static Cutscene ChTut_LvlUnlock()
    {
        Cutscene c = MotherCutsceneDefault("ChTut_LvlUnlock_00");
        return c;
    }

    #endregion

    #region Introduction

    static Cutscene C16_GalaxyUI_UnlockLineImpeded()
    {
        // Another OncePerSession impeded scene, requested by the numbered path for challenge 16.
        Cutscene c = MotherCutsceneDefault("ChInt_Impeded_00");
        c.setup.actors[0].expression = Cutscene.ActorExpression.Happy;
        (c.events[0] as Cutscene.ActionDialogue).actions[0].gestureBefore = Cutscene.ActorGesture.Laugh;

        return c;
    }

    static Cutscene ChInt_End()
    {
        Cutscene c = MotherCutsceneDefault("ChInt_End_00");
        c.setup.actors[0].expression = Cutscene.ActorExpression.Happy;
        return c;
    }

    static Cutscene ChInt_LvlUnlock()
    {
        // Changes only the fifth action, so the key needs at least five lines.
        Cutscene c = MotherCutsceneDefault("ChInt_LvlUnlock_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[4].gestureBefore = Cutscene.ActorGesture.Sigh;
        return c;
    }

    static Cutscene ChInt_M02_Challenge_Outro()
    {
        // Its name matches the Intro progress name for two completed mother challenges at
        // Challenge_Outro, but it plays the ChInt_MChat1 lines.
        Cutscene c = MotherCutsceneDefault("ChInt_MChat1_00");

        return c;
    }

    static Cutscene ChInt_M02_GalaxyUI_OnCompleted()
    {
        // The same progress count at GalaxyUI_OnCompleted plays the ChInt_MChat2 lines.
        Cutscene c = MotherCutsceneDefault("ChInt_MChat2_00");

        return c;
    }

    static Cutscene ChInt_MChat3()
    {
        // Requested through the 0.54 Intro threshold on GalaxyUI_OnCompleted.
        Cutscene c = MotherCutsceneDefault("ChInt_MChat3_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[3].expression = Cutscene.ActorExpression.Happy;
        (c.events[0] as Cutscene.ActionDialogue).actions[4].delayBefore = 0.5f;
        (c.events[0] as Cutscene.ActionDialogue).actions[4].expression = Cutscene.ActorExpression.Idle;

        return c;
    }

    static Cutscene ChInt_MChat4()
    {
        Cutscene c = MotherCutsceneDefault("ChInt_MChat4_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[4].expression = Cutscene.ActorExpression.IdleThinking;

        return c;
    }

    static Cutscene ChInt_MChat5()
    {
        Cutscene c = MotherCutsceneDefault("ChInt_MChat5_00");

        return c;
    }

    static Cutscene C16_Challenge_Intro()
    {
        Cutscene c = MotherCutsceneDefault("C16_Challenge_Intro_00");

        return c;
    }

    static Cutscene Security_FakeExit()
    {
        Cutscene c = MotherCutsceneDefault("Security_FakeExit_00");

        return c;
    }

    static Cutscene Security_Objective()
    {
        Cutscene c = MotherCutsceneDefault("Security_Objective_00");

        return c;
    }

    static Cutscene Security_UnmanagedSpace()
    {
        Cutscene c = MotherCutsceneDefault("Security_UnmanagedSpace_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[1].expression = Cutscene.ActorExpression.Happy;

        return c;
    }

    static Cutscene Security_Wormhole()
    {
        Cutscene c = MotherCutsceneDefault("Security_Wormhole_00");

        return c;
    }

    static Cutscene Security_StopEscaping()
    {
        Cutscene c = MotherCutsceneDefault("Security_StopEscaping_00");

        return c;
    }

    #endregion

    #region Expansion

    static Cutscene Security_RogueIntro()
    {
        // Uses the rogue layout and is untracked, so it plays every time it is requested by name.
        Cutscene c = RogueCutsceneDefault("Security_RogueIntro_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[1].expression = Cutscene.ActorExpression.Happy;
        (c.events[0] as Cutscene.ActionDialogue).actions[2].expression = Cutscene.ActorExpression.IdleThinking;
        (c.events[0] as Cutscene.ActionDialogue).actions[4].expression = Cutscene.ActorExpression.Happy;
        (c.events[0] as Cutscene.ActionDialogue).actions[5].gestureAfter = Cutscene.ActorGesture.Wink;

        return c;
    }

    static Cutscene ChExp_RogueIntro()
    {
        // Tracked as Never. It is requested on every Expansion selection cue and shows only once.
        Cutscene c = RogueCutsceneDefault("RogueIntro_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[1].expression = Cutscene.ActorExpression.Happy;
        (c.events[0] as Cutscene.ActionDialogue).actions[2].expression = Cutscene.ActorExpression.IdleThinking;
        (c.events[0] as Cutscene.ActionDialogue).actions[3].expression = Cutscene.ActorExpression.Idle;
        (c.events[0] as Cutscene.ActionDialogue).actions[4].expression = Cutscene.ActorExpression.Happy;

        return c;
    }

    static Cutscene C25_GalaxyUI_UnlockLineImpeded()
    {
        // Third OncePerSession impeded scene, requested by the numbered path for challenge 25.
        Cutscene c = RogueCutsceneDefault("ChExp_Impeded_00");
        c.setup.actors[0].expression = Cutscene.ActorExpression.Happy;
        (c.events[0] as Cutscene.ActionDialogue).actions[1].expression = Cutscene.ActorExpression.Idle;
        (c.events[0] as Cutscene.ActionDialogue).actions[2].gestureAfter = Cutscene.ActorGesture.Wink;

        return c;
    }

    static Cutscene C25_GalaxyUI_OnCompleted()
    {
        // Requested by the numbered path when cue GalaxyUI_OnCompleted arrives with arg 25.
        Cutscene c = RogueCutsceneDefault("RogueLevels_00");
        c.setup.actors[0].expression = Cutscene.ActorExpression.Happy;
        (c.events[0] as Cutscene.ActionDialogue).actions[0].gestureBefore = Cutscene.ActorGesture.Laugh;

        return c;
    }

    static Cutscene C25_GalaxyUI_OnRefreshChallenges()
    {
        Cutscene c = RogueCutsceneDefault("RogueLevels2_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[2].expression = Cutscene.ActorExpression.Happy;
        (c.events[0] as Cutscene.ActionDialogue).actions[3].expression = Cutscene.ActorExpression.Idle;
        (c.events[0] as Cutscene.ActionDialogue).actions[4].expression = Cutscene.ActorExpression.Happy;
        (c.events[0] as Cutscene.ActionDialogue).actions[4].gestureAfter = Cutscene.ActorGesture.Wink;

        return c;
    }

    

    static Cutscene C86_GalaxyUI_UnlockLineImpeded()
    {
        // Unlike the impeded scenes for challenges 5, 16 and 25, this one is tracked as Never. It
        // appends a coin callback with the default 1 s pause.
        Cutscene c = MotherCutsceneDefaultCoins("ChExp_Impeded2_00", 555555555);

        return c;
    }

    static Cutscene ChExp_End()
    {
        // Requested by the chapter-end scan when arg is the last challenge ID of the chapter with
        // the ChExp_ prefix and the cue is GalaxyUI_OnCompleted.
        Cutscene c = MotherCutsceneDefault("ChExp_End_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[2].expression = Cutscene.ActorExpression.Angry;
        (c.events[0] as Cutscene.ActionDialogue).actions[3].delayBefore = 0.25f;
        (c.events[0] as Cutscene.ActionDialogue).actions[3].expression = Cutscene.ActorExpression.IdleThinking;
        (c.events[0] as Cutscene.ActionDialogue).actions[4].expression = Cutscene.ActorExpression.Idle;

        return c;
    }

    static Cutscene ChExp_MChat1()
    {
        // Requested through the lowest Expansion threshold, 0.10.
        Cutscene c = MotherCutsceneDefault("ChExp_MChat1_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[1].expression = Cutscene.ActorExpression.IdleThinking;
        (c.events[0] as Cutscene.ActionDialogue).actions[3].expression = Cutscene.ActorExpression.Idle;

        return c;
    }

    static Cutscene ChExp_MChat2()
    {
        Cutscene c = MotherCutsceneDefault("ChExp_MChat2_00");

        return c;
    }

    static Cutscene ChExp_MChat3()
    {
        Cutscene c = MotherCutsceneDefault("ChExp_MChat3_00");

        return c;
    }

    static Cutscene ChExp_MChat4()
    {
        Cutscene c = MotherCutsceneDefault("ChExp_MChat4_00");

        return c;
    }

    static Cutscene ChExp_MChat5()
    {
        Cutscene c = MotherCutsceneDefault("ChExp_MChat5_00");

        return c;
    }

    static Cutscene ChExp_MChat6()
    {
        Cutscene c = MotherCutsceneDefault("ChExp_MChat6_00");

        return c;
    }

    static Cutscene ChExp_MChat7()
    {
        // Requested through the highest Expansion threshold, 0.90.
        Cutscene c = MotherCutsceneDefault("ChExp_MChat7_00");

        return c;
    }

    static Cutscene ChExp_R01_GalaxyUI_OnReturn()
    {
        // Rogue progress name for one completed rogue challenge in Expansion at GalaxyUI_OnReturn.
        Cutscene c = RogueCutsceneDefault("ChExp_RChat1_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[2].expression = Cutscene.ActorExpression.IdleThinking;

        return c;
    }

    static Cutscene ChExp_R02_GalaxyUI_OnReturn()
    {
        Cutscene c = RogueCutsceneDefault("ChExp_RChat2_00");

        return c;
    }

    static Cutscene ChExp_R03_GalaxyUI_OnReturn()
    {
        Cutscene c = RogueCutsceneDefault("ChExp_RChat3_00");

        return c;
    }

    static Cutscene ChExp_R04_GalaxyUI_OnReturn()
    {
        Cutscene c = RogueCutsceneDefault("ChExp_RChat4_00");
        c.setup.actors[0].expression = Cutscene.ActorExpression.IdleThinking;

        return c;
    }

    static Cutscene ChExp_R05_GalaxyUI_OnReturn()
    {
        Cutscene c = RogueCutsceneDefault("ChExp_RChat5_00");

        return c;
    }

    static Cutscene C86_Challenge_Intro()
    {
        Cutscene c = MotherCutsceneDefault("C86_Challenge_Intro_00");

        return c;
    }

    static Cutscene Prism_Objective()
    {
        Cutscene c = MotherCutsceneDefault("Prism_Objective_00");

        return c;
    }

    static Cutscene Prism_Entrance()
    {
        Cutscene c = MotherCutsceneDefault("Prism_Entrance_00");

        return c;
    }

    static Cutscene Prism_Inside1()
    {
        // The four Prism_Inside factories each delay their first line by 0.4 s.
        Cutscene c = MotherCutsceneDefault("Prism_Inside1_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[0].delayBefore = 0.4f;

        return c;
    }

    static Cutscene Prism_Inside2()
    {
        Cutscene c = MotherCutsceneDefault("Prism_Inside2_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[0].delayBefore = 0.4f;

        return c;
    }

    static Cutscene Prism_Inside3()
    {
        Cutscene c = MotherCutsceneDefault("Prism_Inside3_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[0].delayBefore = 0.4f;

        return c;
    }

    static Cutscene Prism_Inside4()
    {
        Cutscene c = MotherCutsceneDefault("Prism_Inside4_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[0].delayBefore = 0.4f;
        (c.events[0] as Cutscene.ActionDialogue).actions[4].expression = Cutscene.ActorExpression.IdleThinking;
        (c.events[0] as Cutscene.ActionDialogue).actions[4].gestureAfter = Cutscene.ActorGesture.Sigh;

        return c;
    }

    #endregion

    #region Quarantine

    static Cutscene ChQua_Welcome()
    {
        // Welcome name for the chapter with the ChQua_ prefix, requested on
        // GalaxyUI_BeforePlayerControl. The rogue actor starts IdleThinking.
        Cutscene c = RogueCutsceneDefault("ChQua_Welcome_00");

        c.setup.actors[0].expression = Cutscene.ActorExpression.IdleThinking;

        return c;
    }

    #endregion

    #region Quarantine 2

    static Cutscene C87_Challenge_Intro()
    {
        Cutscene c = MotherCutsceneDefault("C87_Challenge_Intro_00");

        return c;
    }

    static Cutscene Escape_HackIntro()
    {
        Cutscene c = RogueCutsceneDefault("Escape_HackIntro_00");

        c.setup.actors[0].expression = Cutscene.ActorExpression.IdleThinking;

        return c;
    }

    static Cutscene Escape_HackOutro()
    {
        Cutscene c = RogueCutsceneDefault("Escape_HackOutro_00");

        return c;
    }

    static Cutscene Escape_Objective()
    {
        Cutscene c = MotherCutsceneDefault("Escape_Objective_00");

        return c;
    }

    static Cutscene Escape_Lock()
    {
        Cutscene c = MotherCutsceneDefault("Escape_Lock_00");

        return c;
    }

    static Cutscene Escape_Key()
    {
        Cutscene c = MotherCutsceneDefault("Escape_Key_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[0].delayBefore = 0.3f;

        return c;
    }

    static Cutscene Escape_Naughty()
    {
        Cutscene c = MotherCutsceneDefault("Escape_Naughty_00");

        return c;
    }

    static Cutscene C87_Challenge_Outro()
    {
        Cutscene c = MotherCutsceneDefault("C87_Challenge_Outro_00");
        c.setup.actors[0].expression = Cutscene.ActorExpression.Happy;
        (c.events[0] as Cutscene.ActionDialogue).actions[1].delayBefore = 0.25f;
        (c.events[0] as Cutscene.ActionDialogue).actions[1].expression = Cutscene.ActorExpression.Idle;
        (c.events[0] as Cutscene.ActionDialogue).actions[3].delayBefore = 0.5f;
        (c.events[0] as Cutscene.ActionDialogue).actions[5].expression = Cutscene.ActorExpression.Angry;

        return c;
    }

    static Cutscene C87_GalaxyUI_OnReturn()
    {
        Cutscene c = RogueCutsceneDefault("C87_GalaxyUI_OnReturn_00");
        c.setup.actors[0].expression = Cutscene.ActorExpression.IdleThinking;

        return c;
    }

    

    #endregion

    #region Systems

    static Cutscene ChSys_Welcome()
    {
        // The rogue actor starts off screen to the right. A walk-in Action inserted at events[0]
        // moves it to Right after 1.25 s, which places the dialogue at events[1].
        Cutscene c = RogueCutsceneDefault("ChSys_Welcome_00");
        // Change the starting position before the walk-in element is added, so that posAfter has
        // somewhere to move the actor from.
        c.setup.actors[0].pos = Cutscene.ActorPos.OffRight;
        c.setup.actors[0].expression = Cutscene.ActorExpression.Sad;
        Cutscene.ActionElement walkInElement = new Cutscene.ActionElement();
        walkInElement.delayBefore = 1.25f;
        walkInElement.posAfter = Cutscene.ActorPos.Right;
        Cutscene.Action walkIn = new Cutscene.Action();
        walkIn.actions.Add(walkInElement);
        c.events.Insert(0, walkIn);
        ((c.events[1] as Cutscene.ActionDialogue).actions[0] as Cutscene.DialogueElement).speed = Cutscene.DialogueDeliverySpeed.Fast;
        (c.events[1] as Cutscene.ActionDialogue).actions[0].delayAfter = 0.5f;
        (c.events[1] as Cutscene.ActionDialogue).actions[1].expression = Cutscene.ActorExpression.IdleThinking;
        return c;
    }

    static Cutscene C88_Challenge_Intro()
    {
        Cutscene c = RogueCutsceneDefault("C88_Challenge_Intro_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[1].expression = Cutscene.ActorExpression.IdleThinking;
        (c.events[0] as Cutscene.ActionDialogue).actions[5].gestureAfter = Cutscene.ActorGesture.Sigh;
        (c.events[0] as Cutscene.ActionDialogue).actions[6].expression = Cutscene.ActorExpression.Idle;

        return c;
    }

    #endregion

    #region Farewell

    static Cutscene Goodbye_Rogue()
    {
        // Clears the delayAfter on the third line and on the dialogue event itself, so neither
        // adds a pause after it.
        Cutscene c = RogueCutsceneDefault("Goodbye_Rogue_00");
        c.setup.actors[0].expression = Cutscene.ActorExpression.Happy;
        (c.events[0] as Cutscene.ActionDialogue).actions[2].gestureAfter = Cutscene.ActorGesture.Laugh;
        (c.events[0] as Cutscene.ActionDialogue).actions[2].delayAfter = 0f;
        c.events[0].delayAfter = 0f;
        return c;
    }

    static Cutscene Goodbye_Mother()
    {
        Cutscene c = MotherCutsceneDefault("Goodbye_Mother_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[0].delayBefore = 1f;

        return c;
    }

    #endregion

    #region Achievement Quiz

    static Cutscene Quiz1Intro()
    {
        // The quiz intros and outros are untracked. Repeats are held back only by the
        // quizCompletion checks in OnCutsceneCue.
        return MotherCutsceneDefault("Quiz1Intro_00");
    }

    static Cutscene Quiz1Outro()
    {
        // Awards 100 coins after the dialogue, with a 0.5 s pause.
        return MotherCutsceneDefaultCoins("Quiz1Outro_00", 100, 0.5f);
    }

    static Cutscene Quiz2Intro()
    {
        return MotherCutsceneDefault("Quiz2Intro_00");
    }

    static Cutscene Quiz2Outro()
    {
        return MotherCutsceneDefaultCoins("Quiz2Outro_00", 100, 0.5f);
    }

    static Cutscene Quiz3Intro()
    {
        return MotherCutsceneDefault("Quiz3Intro_00");
    }

    static Cutscene Quiz3Outro()
    {
        // Passes -671 to AwardCoins, with the default 1 s pause.
        return MotherCutsceneDefaultCoins("Quiz3Outro_00", -671);
    }

    static Cutscene Quiz3OutroExtra()
    {
        return MotherCutsceneDefault("Quiz3OutroExtra_00");
    }

    public IEnumerator RunQuiz(string intro, int mode, string outro)
    {
        // Runs three stages in order, each waiting for the previous one. Nothing here reads a quiz
        // result, so the outro plays once the quiz screen returns.
        yield return StartCoroutine(Play(intro));

        yield return StartCoroutine(InitQuiz(mode));

        yield return StartCoroutine(Play(outro));
    }

    static IEnumerator InitQuiz(int mode)
    {
        // Static, but the quiz screen is started through instance, so it needs the singleton. The
        // BinaryUI view is added as persistent for the length of the quiz screen.
        CUL.UI.UIView view = CUL.UI.UINavigationController.Instance.CachedUIViews["BinaryUI"];
        CUL.UI.UINavigationController.Instance.AddPersistent(view.name, true);

        // The int mode is cast straight to BinaryUIController.Mode, so quiz numbers 1 to 3 must
        // line up with that enum.
        yield return instance.StartCoroutine(view.GetComponent<BinaryUIController>().RunScreen((BinaryUIController.Mode)mode));

        // Runs only after the quiz screen's coroutine has finished.
        CUL.UI.UINavigationController.Instance.RemovePersistent(view.name);
    }

    #endregion

    static Cutscene RogueHackIntro()
    {
        // Tracked as Never. OnCutsceneCue builds no name that matches it, so it is reached by name
        // through ForceCutscene or RunQuiz.
        Cutscene c = RogueCutsceneDefault("RogueHackIntro_00");
        c.setup.actors[0].expression = Cutscene.ActorExpression.Happy;
        (c.events[0] as Cutscene.ActionDialogue).actions[1].expression = Cutscene.ActorExpression.Idle;

        return c;
    }

    static Cutscene RogueHackIntro2()
    {
        Cutscene c = RogueCutsceneDefault("RogueHackIntro2_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[0].gestureAfter = Cutscene.ActorGesture.Laugh;
        // Clears the dialogue event's trailing delay so that nothing waits after the laugh.
        c.events[0].delayAfter = 0f;
        return c;
    }

    static Cutscene RogueHackOutro()
    {
        Cutscene c = RogueCutsceneDefault("RogueHackOutro_00");
        c.setup.actors[0].expression = Cutscene.ActorExpression.Happy;
        (c.events[0] as Cutscene.ActionDialogue).actions[0].gestureBefore = Cutscene.ActorGesture.Love;
        (c.events[0] as Cutscene.ActionDialogue).actions[1].expression = Cutscene.ActorExpression.Idle;
        (c.events[0] as Cutscene.ActionDialogue).actions[2].expression = Cutscene.ActorExpression.IdleThinking;
        (c.events[0] as Cutscene.ActionDialogue).actions[2].gestureAfter = Cutscene.ActorGesture.Wink;

        return c;
    }

   

    static Cutscene LeaderboardIntro()
    {
        // The two expression changes run before the insert below, so they still address the
        // dialogue at events[0]. After the insert, a walk-in Action moves Mother from OffLeft to
        // Left after 0.5 s.
        Cutscene c = MotherCutsceneDefault("LeaderboardIntro_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[1].expression = Cutscene.ActorExpression.IdleThinking;
        (c.events[0] as Cutscene.ActionDialogue).actions[2].expression = Cutscene.ActorExpression.Idle;
        c.setup.actors[0].pos = Cutscene.ActorPos.OffLeft;
        Cutscene.ActionElement walkInElement = new Cutscene.ActionElement();
        walkInElement.delayBefore = 0.5f;
        walkInElement.posAfter = Cutscene.ActorPos.Left;
        Cutscene.Action walkIn = new Cutscene.Action();
        walkIn.actions.Add(walkInElement);
        c.events.Insert(0, walkIn);

        return c;
    }

    static Cutscene QuitLevelTutorial()
    {
        Cutscene c = MotherCutsceneDefault("Tutorial_QuitLevel_00");

        // The racing UI is looked up when the factory runs, not when the callbacks fire, so that
        // view must already be cached. Both lambdas capture this reference.
        RacingUIController racingUI = CUL.UI.UINavigationController.Instance.CachedUIViews["RacingUI"].GetComponent<RacingUIController>();

        System.Action showQuitTutorial = () => racingUI.Tutorial_QuitLevel(true);
        System.Action hideQuitTutorial = () => racingUI.Tutorial_QuitLevel(false);
        // The show-hint callback goes first and the hide-hint callback goes last, so the hint
        // stays up for the whole dialogue. The insert moves the dialogue to events[1].
        c.events.Insert(0, new Cutscene.Callback(showQuitTutorial));
        c.events.Add(new Cutscene.Callback(hideQuitTutorial));

        (c.events[1] as Cutscene.ActionDialogue).actions[0].delayBefore = 1.5f;


        return c;
    }

    static Cutscene UnlockLineTutorial()
    {
        // Requested in Intro on GalaxyUI_BeforePlayerControl once two challenges are complete.
        Cutscene c = MotherCutsceneDefault("Tutorial_UnlockLine_00");

        (c.events[0] as Cutscene.ActionDialogue).actions[2].delayBefore = 0.75f;


        return c;
    }

    static Cutscene FirstTalkNode()
    {
        // Tracked as Never and starts Happy, with a laugh before the first line.
        Cutscene c = MotherCutsceneDefault("FirstTalkNode_00");
        c.setup.actors[0].expression = Cutscene.ActorExpression.Happy;
        (c.events[0] as Cutscene.ActionDialogue).actions[0].gestureBefore = Cutscene.ActorGesture.Laugh;

        return c;
    }

    static Cutscene FirstFileCollected()
    {
        // Rogue-layout scene, tracked as Never, that starts IdleThinking.
        Cutscene c = RogueCutsceneDefault("FirstFileCollected_00");
        c.setup.actors[0].expression = Cutscene.ActorExpression.IdleThinking;

        return c;
    }

    static Cutscene BoostTutorial()
    {
        Cutscene c = MotherCutsceneDefault("BoostTutorial_00");

        return c;
    }

    static Cutscene NoThrustTutorial()
    {
        Cutscene c = MotherCutsceneDefault("NoThrustTutorial_00");

        return c;
    }


    #region Talk

    static Cutscene Talk_00()
    {
        // The Talk_ factories are untracked, so each one plays every time it is requested by name.
        Cutscene c = MotherCutsceneDefault("Talk00_00");

        return c;
    }

    static Cutscene Talk_01()
    {
        Cutscene c = MotherCutsceneDefault("Talk01_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[3].expression = Cutscene.ActorExpression.Happy;

        return c;
    }

    static Cutscene Talk_02()
    {
        Cutscene c = MotherCutsceneDefault("Talk02_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[3].expression = Cutscene.ActorExpression.IdleThinking;
        
        return c;
    }

    static Cutscene Talk_03()
    {
        Cutscene c = MotherCutsceneDefault("Talk03_00");

        return c;
    }

    static Cutscene Talk_04()
    {
        Cutscene c = MotherCutsceneDefault("Talk04_00");

        return c;
    }

    static Cutscene Talk_05()
    {
        Cutscene c = MotherCutsceneDefault("Talk05_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[3].expression = Cutscene.ActorExpression.Happy;

        return c;
    }

    static Cutscene Talk_06()
    {
        Cutscene c = MotherCutsceneDefault("Talk06_00");

        return c;
    }

    static Cutscene Talk_07()
    {
        // Merges two scenes. The rogue's dialogue ends by moving the rogue to OffRight, and
        // Mother's dialogue from a second default scene follows it.
        Cutscene c = RogueCutsceneDefault("Talk07_00");
        Cutscene.ActionDialogue dialogueEvent = (c.events[0] as Cutscene.ActionDialogue);
        dialogueEvent.actions[dialogueEvent.actions.Count - 1].posAfter = Cutscene.ActorPos.OffRight;
        dialogueEvent.actions[0].gestureBefore = Cutscene.ActorGesture.Laugh;
        dialogueEvent.actions[0].expression = Cutscene.ActorExpression.Happy;
        dialogueEvent.actions[3].gestureBefore = Cutscene.ActorGesture.Shrug;

        // Insert Mother cutscene
        Cutscene motherCutscene = MotherCutsceneDefault("Talk07a_00");
        // Mother's actor info is appended as setup.actors[1], and her dialogue's actor is set to 1
        // to match. She starts OffLeft, and her last line has posBefore Left.
        motherCutscene.setup.actors[0].pos = Cutscene.ActorPos.OffLeft; // Mother starts offscreen
        Cutscene.ActionDialogue motherDialogueEvent = (motherCutscene.events[0] as Cutscene.ActionDialogue);
        motherDialogueEvent.actions[motherDialogueEvent.actions.Count - 1].posBefore = Cutscene.ActorPos.Left;
        motherDialogueEvent.actor = 1;

        // Only the first actor and the first event are taken from the helper scene; the rest of
        // that scene is discarded.
        c.setup.actors.Add(motherCutscene.setup.actors[0]);
        c.events.Add(motherCutscene.events[0]);


        return c;
    }

    static Cutscene Talk_08()
    {
        Cutscene c = MotherCutsceneDefault("Talk08_00");

        return c;
    }

    static Cutscene Talk_09()
    {
        Cutscene c = MotherCutsceneDefault("Talk09_00");
        c.setup.actors[0].expression = Cutscene.ActorExpression.Happy;
        (c.events[0] as Cutscene.ActionDialogue).actions[1].expression = Cutscene.ActorExpression.Idle;
        (c.events[0] as Cutscene.ActionDialogue).actions[2].expression = Cutscene.ActorExpression.Happy;
        (c.events[0] as Cutscene.ActionDialogue).actions[2].gestureAfter = Cutscene.ActorGesture.Laugh;

        return c;
    }

    static Cutscene Talk_10()
    {
        Cutscene c = MotherCutsceneDefault("Talk10_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[1].expression = Cutscene.ActorExpression.Happy;

        return c;
    }

    static Cutscene Talk_11()
    {
        Cutscene c = MotherCutsceneDefault("Talk11_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[3].gestureAfter = Cutscene.ActorGesture.Glitch;
        (c.events[0] as Cutscene.ActionDialogue).actions[4].gestureBefore = Cutscene.ActorGesture.Sigh;
        (c.events[0] as Cutscene.ActionDialogue).actions[4].expression = Cutscene.ActorExpression.IdleThinking;

        return c;
    }

    static Cutscene Talk_12()
    {
        Cutscene c = MotherCutsceneDefault("Talk12_00");

        return c;
    }

    static Cutscene Talk_13()
    {
        Cutscene c = MotherCutsceneDefault("Talk13_00");

        return c;
    }

    static Cutscene Talk_14()
    {
        Cutscene c = MotherCutsceneDefault("Talk14_00");
        (c.events[0] as Cutscene.ActionDialogue).actions[3].gestureBefore = Cutscene.ActorGesture.Sigh;

        return c;
    }

    static Cutscene Talk_15()
    {
        // Passes -100 to AwardCoins after the dialogue, with the default 1 s pause.
        Cutscene c = MotherCutsceneDefaultCoins("Talk15_00", -100);

        return c;
    }
    #endregion

    #region File

    static Cutscene File_00()
    {
        // The File_ factories are untracked plain Mother dialogues, reached only by name through
        // reflection.
        Cutscene c = MotherCutsceneDefault("File00_00");

        return c;
    }

    static Cutscene File_01()
    {
        Cutscene c = MotherCutsceneDefault("File01_00");

        return c;
    }

    static Cutscene File_02()
    {
        Cutscene c = MotherCutsceneDefault("File02_00");

        return c;
    }

    static Cutscene File_03()
    {
        Cutscene c = MotherCutsceneDefault("File03_00");

        return c;
    }

    static Cutscene File_04()
    {
        Cutscene c = MotherCutsceneDefault("File04_00");

        return c;
    }

    static Cutscene File_05()
    {
        Cutscene c = MotherCutsceneDefault("File05_00");

        return c;
    }

    static Cutscene File_06()
    {
        Cutscene c = MotherCutsceneDefault("File06_00");

        return c;
    }

    static Cutscene File_07()
    {
        Cutscene c = MotherCutsceneDefault("File07_00");

        return c;
    }

    static Cutscene File_08()
    {
        Cutscene c = MotherCutsceneDefault("File08_00");

        return c;
    }

    static Cutscene File_09()
    {
        Cutscene c = MotherCutsceneDefault("File09_00");

        return c;
    }

    static Cutscene File_10()
    {
        Cutscene c = MotherCutsceneDefault("File10_00");

        return c;
    }

    static Cutscene File_11()
    {
        Cutscene c = MotherCutsceneDefault("File11_00");

        return c;
    }

    static Cutscene File_12()
    {
        Cutscene c = MotherCutsceneDefault("File12_00");

        return c;
    }

    static Cutscene File_13()
    {
        Cutscene c = MotherCutsceneDefault("File13_00");

        return c;
    }

    static Cutscene File_14()
    {
        Cutscene c = MotherCutsceneDefault("File14_00");

        return c;
    }

    static Cutscene File_15()
    {
        Cutscene c = MotherCutsceneDefault("File15_00");

        return c;
    }
    #endregion

    // ===================== Factory Helpers =====================

    static List<string> GetKeyList(string key)
    {
        // Builds the ordered key list for one dialogue: the key itself, then, if it ends in _00,
        // the keys _01, _02 and so on for as long as each one exists. Example: with Talk05_01 and
        // Talk05_02 present, Talk05_00 gives three keys, and a missing _03 stops the scan even if
        // _04 exists. The root key is added without checking that it exists.
        List<string> keys = new List<string>();
        keys.Add(key); // add the root key.

        // The key must be at least three characters long, or Substring throws. A null key throws
        // here as well.
        string end = key.Substring(key.Length - 3, 3);
        if (end == "_00")
        {
            var keyStem = key.Substring(0, key.Length - 3);
            int counter = 0;
            while (true)
            {
                counter += 1;
                // The format pads to two digits, so the key after _99 is _100.
                string detectedKey = keyStem + string.Format("_{0:00}", counter);
                if (Localization.Exists(detectedKey))
                {
                    keys.Add(detectedKey);
                }
                else
                {
                    break;
                }
            }
        }

        return keys;
    }

    static Cutscene MotherCutsceneDefault(string key)
    {
        // Default layout: one Mother actor at Left with an Idle expression and OffLeft for both
        // trailing positions. It also adds one dialogue event for actor 0. A null key gives a
        // scene with the actor and no events, and index-based adjustments on such a scene would
        // throw.
        Cutscene c = new Cutscene();
        c.setup.actors.Add(new Cutscene.ActorInfo(Cutscene.ActorId.Mother, Cutscene.ActorPos.Left, Cutscene.ActorExpression.Idle, Cutscene.ActorPos.OffLeft, Cutscene.ActorPos.OffLeft));

        if (key != null)
        {
            c.events.Add(new Cutscene.ActionDialogue(GetKeyList(key), 0));
        }

        return c;
    }

    static Cutscene MotherCutsceneDefaultCoins(string key, int coins, float delay = 1f)
    {
        // Appends a coin callback after whatever MotherCutsceneDefault built; the delay defaults
        // to 1 s.
        Cutscene c = MotherCutsceneDefault(key);
        // Goes through instance, so the singleton must exist. The iterator is created here, but it
        // awards nothing until it is stepped.
        c.events.Add(new Cutscene.Callback(instance.AwardCoinsAndDelay(coins, delay)));

        return c;
    }

    static Cutscene RogueCutsceneDefault(string key)
    {
        // Rogue counterpart: the Rogue actor at Right with OffRight for both trailing positions.
        // The key is not checked for null here, so it must be non-null for GetKeyList.
        Cutscene c = new Cutscene();
        c.setup.actors.Add(new Cutscene.ActorInfo(Cutscene.ActorId.Rogue, Cutscene.ActorPos.Right, Cutscene.ActorExpression.Idle, Cutscene.ActorPos.OffRight, Cutscene.ActorPos.OffRight));
        c.events.Add(new Cutscene.ActionDialogue(GetKeyList(key), 0));

        return c;
    }

    static void AwardCoins(int coins)
    {
        StoryManager.instance.AwardCoins(coins);
    }

    public IEnumerator AwardCoinsAndDelay(int coins, float delay = 1f)
    {
        // Coins are awarded on the first step. The pause is skipped when disableAllDialogue is
        // set. It uses real time, so it still runs out when Time.timeScale is 0.
        AwardCoins(coins);
        if (!GameManager.instance.disableAllDialogue)
        {
            yield return new WaitForSecondsRealtime(delay);
        }
    }

    #endregion

    // ===================== Support Methods =====================

    CutsceneInfo GetCutsceneByName(string name)
    {
        // Linear search comparing each delegate's method name with the given name. The first match
        // wins, so a second entry for the same method could never be found.
        for (int i = 0; i < cutscenes.Length; i++)
        {
            if (cutscenes[i].method.Method.Name == name)
                return cutscenes[i];
        }

        return null;
    }

    #region Player Data

    void GetCutscenePlayerData()
    {
        // Copies the saved flags into the table by position. A null array leaves every flag at
        // false.
        BitArray cutscenePlayed = PlayerData.instance.GetCutsceneReplayInfo();
        if (cutscenePlayed == null)
        {
            if (GameManager.instance.verboseLogCutscenes)
            {
                Debug.LogWarning("Cutscene replay data from playerData doesn't appear to be valid.");
            }

            return;
        }

        for (int i = 0; i < cutscenes.Length; i++)
        {
            // If the saved data is shorter than the table, the remaining entries keep false, so
            // appended scenes count as unplayed. Saved bits beyond the table length are ignored.
            if(i >= cutscenePlayed.Length)
            {
                if (GameManager.instance.verboseLogCutscenes)
                {
                    Debug.LogWarning("Warning: There are more cutscenes than played data stored in playerData.");
                }
                break;
            }

            cutscenes[i].InitPlayed(cutscenePlayed[i]);
        }
    }

    void SetCutscenePlayedData()
    {
        // Rebuilds the whole bit array from the table on every call. Bit i is true only for a
        // Never entry that has played, so OncePerSession and Always entries are always saved as
        // playable.
        BitArray cutscenePlayed = new BitArray(cutscenes.Length);

        for (int i = 0; i < cutscenes.Length; i++)
        {
            cutscenePlayed.Set(i, !cutscenes[i].CanPlayNextSession());
        }

        PlayerData.instance.SetCutsceneReplayInfo(cutscenePlayed);
    }

    #endregion
}
