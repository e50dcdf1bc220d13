/*
 * Moves a horizontal marker across the galaxy map, with the marker's x position as the player's
 * saved progress. Animate turns pending awarded stars into a target distance, and MoveTo eases the
 * marker toward it frame by frame. On the way it leaves last-position markers and shockwaves, and
 * it stops at locked blocking challenges or past the last challenge. Each move ends by writing the
 * offset and the progress fractions back to PlayerData. The chapter decoration roots follow the
 * story chapter, and a looping sound follows the movement speed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DarkTonic.MasterAudio;
using CUL;

public class UnlockLine : MonoBehaviour {
    public delegate void Broadcast();
    /// <summary>
    /// The event is raised from SetOffset, so it fires on every write to currentOffset, including
    /// each frame of a MoveTo loop and the placement in Awake.
    /// </summary>
    public event Broadcast Event_UnlockLine_Moved; // Triggered on player move to new position, NOT the animation and NOT on IMPEDE

    private enum State {
        NONE,
        Ready,
        Moving,
        Impeded,
    }

    private enum ChapterState {
        NONE,
        Tutorial,
        Intro,
        Expansion,
        Quarantine,
        SystemFailure,
        Epilogue,
    }

    public GalaxyUIController controller;

    private RectTransform rect;

    /// <summary>
    /// True only between moves: MoveTo sets Moving, HandleImpediment sets Impeded, and MoveTo
    /// returns to Ready after saving.
    /// </summary>
    public bool ready { get { return state == State.Ready; } }

    /// <summary>
    /// This is the target of the current move, which can be lowered mid-move to just past an
    /// obstacle or to maxOffset.
    /// </summary>
    private float targetOffset;
    /// <summary>
    /// RefreshFromChallengeControls sets this to the furthest challenge x plus maxOffsetBuffer.
    /// </summary>
    private float maxOffset;
    /// <summary>
    /// When blocked, the line settles this far past the blocking challenge's x.
    /// </summary>
    private const float obstacleBuffer = 1f;
    private const float maxOffsetBuffer = 80f; // How far beyond the last challenge does the stopper sit? (Gap after)

    [Header("Star dist curve")]
    public AnimationCurve starFalloff;
    /// <summary>
    /// Fraction of the remaining gap covered per frame at 60 fps. Short moves use the fast value
    /// and long moves the slow one, blended in CalculateMovementSpeeds.
    /// </summary>
    private const float lerpSpeedFast = 175f / 1000f;
    private const float lerpSpeedSlow = 50f / 1000f;
    /// <summary>
    /// Distance from the target at which a move snaps and finishes; longer moves allow a larger
    /// value.
    /// </summary>
    private const float thresholdFast = 1f;
    private const float thresholdSlow = 5f;
    [Header("Star dist presets")]
    public float firstVisitDist = 150f;
    public float starPushDist = 160f; // If you're right on top of a challenge
    public float starDist = 75f; // If you're all the way out at falloff dist
    public float starPushDistRogue = 160f; // Rogue chapter versions because I need to slightly tweak these numbers !!!!
    public float starDistRogue = 75f; // Rogue chapter versions because I need to slightly tweak these numbers !!!!
    public float additionalStarMultiplier = 65f / 100f; // Multiplicitively reduces starPushDist and starDist when 2+ star handling
    private float currentLerpSpeed = lerpSpeedFast;
    private float currentThreshold = thresholdFast;

    [Header("GameOjbect root Refs")]
    public GameObject root;
    public GameObject tutorialRoot;
    public GameObject introRoot;
    public GameObject expansionRoot;
    public GameObject quarantineRoot;
    public GameObject systemFailureRoot;
    public GameObject epilogueRoot;

    [Header("Last position feedback prefab")]
    public GameObject unlockLineLastPos;

    /// <summary>
    /// Challenges that block the line and are still below unlocked. The list is rebuilt at the
    /// start of every move.
    /// </summary>
    private List<ChallengeControl> obstacles = new List<ChallengeControl>();

    /// <summary>
    /// Filled in parallel by Animate with one entry per pending star, and used in order as the line
    /// passes each recorded position.
    /// </summary>
    private List<float> lastPosList = new List<float>();
    private List<ShockwaveInfo> shockwaveList = new List<ShockwaveInfo>();

    public float delayForFX = 1f;

    public Color lastPosCol;

    [Header("Sound")]
    [SoundGroup]
    public string starAwarded;
    [SoundGroup]
    public string unlockLineMoving;

    private SoundGroupVariation movingVar;
    private AudioSource movingSource;

    public AnimationCurve stepVSPitch;
    public AnimationCurve stepVSVol;

    private State state = State.Ready;

    /// <summary>
    /// Starts at NONE so the first SetChapterState call always applies.
    /// </summary>
    private ChapterState visualState = ChapterState.NONE;

    /// <summary>
    /// Set once Animate has used the pending stars. UpdatePlayerData clears the stored list only
    /// when this is set, so a move started by Init does not throw away stars Animate has not
    /// handled yet.
    /// </summary>
    private bool unhandledStarsHandled = false;

    /// <summary>
    /// Pairs a challenge id with the bump distance, which is reused as the shockwave size.
    /// </summary>
    private struct ShockwaveInfo {
        public int id;
        public float size;
        public ShockwaveInfo(int id, float size) {
            this.id = id;
            this.size = size;
        }
    }

    void Awake() {
        rect = GetComponent<RectTransform>();
        state = State.Ready;
        // The saved offset is written through SetOffset before challenge positions exist, so this
        // already raises the moved event.
        currentOffset = PlayerData.instance.GetUnlockLineInfo().offset;
        RefreshChapterState(true);
        StoryManager.Event_StoryManager_ChapterChange += OnChapterChange;
    }
    void OnDisable() {
        ForceStopMovingSound();
    }
    void Start() {
        StartCoroutine(Init());
    }
    /// <summary>
    /// The immediate move skips all animation and obstacle checks. It places the line and
    /// recomputes the saved progress once challenge controls exist.
    /// </summary>
    IEnumerator Init() {
        yield return StartCoroutine(WaitForChallengeControlInit());
        StartCoroutine(MoveTo(currentOffset, true)); // Have to do Init() in places. Also move up so previous completion challenges highlight properly
    }
    /// <summary>
    /// Chapter progress is reset to -1 while total progress is kept. Only Quarantine and Epilogue
    /// swap decorations right away; other chapters wait for Refresh.
    /// </summary>
    void OnChapterChange(StoryManager.Chapter newChapter) {
        var info = PlayerData.instance.GetUnlockLineInfo();
        PlayerData.instance.SetUnlockLineProgress(info.progressTotal, -1f);

        if((newChapter == StoryManager.Chapter.Quarantine) || (newChapter == StoryManager.Chapter.Epilogue)) {
            RefreshChapterState(true); // Refresh right now because we need to show/hide improperly placed chapter line decorations with the at-the-time correct bounds
        }
        
    }
    /// <summary>
    /// Hides every chapter root, then shows only the one for the new state; a repeat of the current
    /// state does nothing.
    /// </summary>
    void SetChapterState(ChapterState newState, bool immediate = false) {
        if(newState == visualState) { return; }

        // Setup blank slate
        tutorialRoot.SetActive(false);
        introRoot.SetActive(false);
        expansionRoot.SetActive(false);
        quarantineRoot.SetActive(false);
        systemFailureRoot.SetActive(false);
        epilogueRoot.SetActive(false);

        switch(newState) {
            case ChapterState.Tutorial: { tutorialRoot.SetActive(true); break; }
            case ChapterState.Intro: { introRoot.SetActive(true); break; }
            case ChapterState.Expansion: { expansionRoot.SetActive(true); break; }
            case ChapterState.Quarantine: { quarantineRoot.SetActive(true); break; }
            case ChapterState.SystemFailure: { systemFailureRoot.SetActive(true); break; }
            case ChapterState.Epilogue: { epilogueRoot.SetActive(true); break; }
        }

        visualState = newState;
    }
    /// <summary>
    /// A NONE chapter shows the tutorial decorations. An unknown chapter only logs a warning and
    /// leaves the current decorations as they are.
    /// </summary>
    void RefreshChapterState(bool immediate = false) {
        var newState = ChapterState.NONE;
        var info = StoryManager.instance.GetStoryInfo();
        switch(info.chapter) {
            case StoryManager.Chapter.NONE: // Intended fallthrough
            case StoryManager.Chapter.Tutorial: {
                newState = ChapterState.Tutorial;
                break;
            }
            case StoryManager.Chapter.Intro: {
                newState = ChapterState.Intro;
                break;
            }
            case StoryManager.Chapter.Expansion: {
                newState = ChapterState.Expansion;
                break;
            }
            case StoryManager.Chapter.Quarantine: {
                newState = ChapterState.Quarantine;
                break;
            }
            case StoryManager.Chapter.SystemFailure: {
                newState = ChapterState.SystemFailure;
                break;
            }
            case StoryManager.Chapter.Epilogue: {
                newState = ChapterState.Epilogue;
                break;
            }
            default: {
                Debug.LogWarning("Unhandled chapter type in unlockline.");
                break;
            }
        }

        if(newState != ChapterState.NONE) {
            SetChapterState(newState, immediate);
        }
        
    }
    public IEnumerator Refresh() {
        RefreshChapterState();
        yield return StartCoroutine(Animate());
    }
    /// <summary>
    /// Chapter progress is the offset's position between two challenges from ChapterBounds, clamped
    /// to 0..1. For example, start 400, end 1200 and offset 800 give 0.5. If no challenge is found
    /// for the start, 0 is used. Total progress is the offset divided by maxOffset.
    /// </summary>
    private void UpdatePlayerData() {
        RefreshFromChallengeControls();
        // Progress Stuff
        var info = StoryManager.instance.GetStoryInfo();
        float start = 0f;
        ChallengeControl startControl;
        controller.challengeControls.TryGetValue(StoryManager.instance.ChapterBounds[(int)info.chapter-1,1], out startControl);
        if(startControl) {
            start = startControl.transform.localPosition.x;
        }
        float end = controller.challengeControls[StoryManager.instance.ChapterBounds[(int)info.chapter, 1]].transform.localPosition.x;
        float totalProg = currentOffset / maxOffset;
        float chapterProg = Mathf.InverseLerp(start, end, currentOffset);

        if(unhandledStarsHandled) {
            PlayerData.instance.ClearUnlockLineUnhandledAwardedStars();
            unhandledStarsHandled = false;
        }

        PlayerData.instance.SetUnlockLineOffset(currentOffset);
        PlayerData.instance.SetUnlockLineProgress(totalProg, chapterProg);


    }
    public IEnumerator Animate() {
        yield return StartCoroutine(WaitForChallengeControlInit());
        // A new game, with at most one star in total, moves to the fixed firstVisitDist and counts
        // the pending stars as handled.
        if(PlayerData.instance.GetTotalStarsAwarded() <= 1) { // If one star or fewer awarded - A new game
            unhandledStarsHandled = true;
            yield return StartCoroutine(MoveTo(firstVisitDist));
            yield break;
        }

        var data = PlayerData.instance.GetUnlockLineInfo();
        // With no pending stars, nothing moves and nothing is saved.
        if(data.unhandledAwardedStars.Count == 0) { yield break; }

        var storyInfo = StoryManager.instance.GetStoryInfo();

        var awardedStars = data.unhandledAwardedStars;
        // If the decorations still show an earlier chapter than the story, the method returns and
        // the stars stay pending. The Expansion case also refreshes the decorations so a later
        // Animate can go ahead. Other visual states fall through.
        switch(visualState) {
            case ChapterState.Tutorial: {
                if(storyInfo.chapter > StoryManager.Chapter.Tutorial) { yield break; } // Not ready to handle unhandled stars for chapter (don't break in case not ready to visually reload)
                break;
            }
            case ChapterState.Intro: {
                if(storyInfo.chapter > StoryManager.Chapter.Intro) { yield break; } // Not ready to handle unhandled stars for chapter (don't break in case not ready to visually reload)
                break;
            }
            case ChapterState.Expansion: {
                if(storyInfo.chapter > StoryManager.Chapter.Expansion) {
                    RefreshChapterState(); // We might be loading a bigger save which never got the chance to load the intro chapter and see only the expansion chapter.
                    yield break;
                }
                break;
            }

        }

        // Every pending entry is treated as a star of the first listed challenge. firstStar is set
        // when that challenge's total stars equals the pending count.
        var challengeData = PlayerData.instance.GetChallengeDataRecord(awardedStars[0]);
        bool firstStar = false;
        if(challengeData.starsAwarded == awardedStars.Count) {
            firstStar = true; // They've never been here before
        }

        lastPosList.Clear();
        shockwaveList.Clear();

        var currPos = currentOffset;
        var id = awardedStars[0];
        var control = controller.GetChallengeControlByID(id);
        if(control == null) { Debug.LogWarning("Unhandled star value can't be found! That's super weird. id = " + id); yield break; }
        var starPos = control.GetComponent<RectTransform>().localPosition.x;

        bool isRogue = GameManager.instance.challenges.Rows[id]._RogueMode != -1;
        var push = isRogue ? starPushDistRogue : starPushDist;
        var nudge = isRogue ? starDistRogue : starDist;

        // Each star records the current position for a last-position marker and then adds a bump.
        // The bump is Lerp(nudge, push, curve(currPos - starPos)), where a curve value of 0 gives
        // nudge and 1 gives push. With the defaults and a curve value of 0.5 the bump is 117.5.
        // Every star except a first-ever star is scaled by 0.65, giving 76.375.
        for(int i=0; i<awardedStars.Count; i++) {
            lastPosList.Add(currPos);
            var currDist = currPos - starPos;
            var bump = Mathf.Lerp(nudge, push, starFalloff.Evaluate(currDist));

            if(i > 0 || !firstStar) { bump *= additionalStarMultiplier; }

            // From Quarantine on, the line only advances for challenge ids at or past the previous
            // chapter's bound. The shockwave is queued either way.
            if( (storyInfo.chapter < StoryManager.Chapter.Quarantine) || (id >= StoryManager.instance.ChapterBounds[(int)storyInfo.chapter-1,1])) {
                currPos += bump;
            }
            shockwaveList.Add(new ShockwaveInfo(id, bump));

            // The first star is left out here; later stars each play the award sound at the
            // challenge.
            if(i > 0) {
                MasterAudio.PlaySound3DFollowTransformAndForget(starAwarded, controller.GetChallengeControlByID(id).transform, 0.2f); // Since multiple unlock line ships have children with audio, we cannot halt the sound from finishing.
            }
        }

        unhandledStarsHandled = true;
        yield return StartCoroutine(MoveTo(currPos));
    }
    private void StartShockwave(int id, float size, float delay) {
        var control = controller.GetChallengeControlByID(id);
        control.CreateShockwave(size, delay, control.isRogue ? UIChallengeShockwave.Colour.Rogue : UIChallengeShockwave.Colour.LevelComplete);
    }
    /// <summary>
    /// Each frame the line eases toward the target and drops markers for recorded positions it
    /// passes. It stops at the first frame where it reaches an obstacle or exceeds maxOffset. It
    /// then snaps to the final target, handles any impediment and saves.
    /// </summary>
    IEnumerator MoveTo(float offset, bool immediate = false) {
        RefreshFromChallengeControls();
        state = State.Moving;
        targetOffset = offset; 
        CalculateMovementSpeeds();

        // An immediate move skips the flicker, the sound and the whole loop, so obstacles and
        // maxOffset are not checked.
        if(!immediate) { 
            StartCoroutine(FlickerWhileMoving()); 
            StartMovingSound();
        }

        bool impeded = false;
        bool finished = false;

        int impededID = -1;

        if(!immediate) {
            while(!impeded && !finished) {
                // Move towards target (or finish)
                if(targetOffset - rect.localPosition.x < currentThreshold) { // Close enough
                    currentOffset = targetOffset;
                    finished = true;
                }
                else {
                    // Lerp
                    var oldOffset = currentOffset;
                    // The step is scaled by deltaTime * 60: at 60 fps the fraction is
                    // currentLerpSpeed, and at 30 fps it is twice that. The speed passed to the
                    // sound is in units per second.
                    currentOffset = Mathf.Lerp(rect.localPosition.x, targetOffset, currentLerpSpeed * (Time.deltaTime * 60f));
                    UpdateMovingSound((currentOffset - oldOffset) * (1f / Time.deltaTime));
                }
                // Check for last pos created
                int i = 0;
                // Each recorded position the line has passed spawns a marker at that position and
                // fires the oldest queued shockwave.
                while(i < lastPosList.Count) {
                    if(currentOffset > lastPosList[i]) {
                        CreateLastPos(lastPosList[i]);
                        StartShockwave(shockwaveList[0].id, shockwaveList[0].size, 0f);
                        lastPosList.RemoveAt(0);
                        shockwaveList.RemoveAt(0);
                    }
                    else {
                        i++;
                    }
                }
                // Check for obstacles in our path
                for(int j = 0; j < obstacles.Count; j++) {
                    var control = obstacles[j];
                    if(currentOffset >= control.transform.localPosition.x) { // Pass
                        targetOffset = control.transform.localPosition.x + obstacleBuffer;
                        impeded = true;
                        impededID = control.challengeID;
                    }
                }
                // Check for magic max distance
                if(currentOffset > maxOffset) { // Don't forget buffer from last challenge
                    targetOffset = maxOffset;
                    finished = true;
                }
                yield return null;
            }
        }

        // When blocked, this snaps the line to the obstacle x plus obstacleBuffer.
        currentOffset = targetOffset; // Make sure we are where we're intended to be.

        if(!immediate) {
            UpdateMovingSound(0f);
            StopMovingSound();
        }

        // If we're impeded, we should create shockwaves for the remaining stars
        if(impeded) {
            float delay = 0.25f;
            foreach(var missedStar in shockwaveList) {
                StartShockwave(missedStar.id, missedStar.size, delay);
                delay += 0.25f;
            }
            yield return StartCoroutine(HandleImpediment(impededID)); // Also works for None (-1)
        }
        // Saving happens after HandleImpediment, so that method still sees the offset from before
        // the move.
        UpdatePlayerData();

        state = State.Ready;

        if(!immediate) {
            // Holds for half a second before a waiting Animate or Refresh caller resumes.
            yield return new WaitForSeconds(0.5f);
        }
    }
    /// <summary>
    /// The marker is added under the line's parent as the first sibling, so it draws behind, at the
    /// line's y and the given x.
    /// </summary>
    private void CreateLastPos(float pos) {
        var go = Instantiate(unlockLineLastPos);
        go.transform.SetParent(transform.parent);
        go.transform.localScale = Vector3.one;
        go.transform.localRotation = Quaternion.identity;
        go.transform.SetAsFirstSibling();
        var newPos = rect.localPosition;
        newPos.x = pos;
        go.GetComponent<RectTransform>().localPosition = newPos;

        go.GetComponent<UIUnlockLineLastPos>().Go(lastPosCol); // Initialise animation
    }
    /// <summary>
    /// Alpha flips between a random dim value and 1 on alternate frames, and the loop only checks
    /// the state after restoring 1, so the line always ends fully opaque.
    /// </summary>
    IEnumerator FlickerWhileMoving() {
        var rootCG = root.GetComponent<CanvasGroup>();
        while(state == State.Moving) {
            rootCG.alpha = Random.Range(0.6f, 0.8f);
            yield return null;
            rootCG.alpha = 1f;
            yield return null;
        }
    }
    /// <summary>
    /// The camera pans only when the blocked offset differs from the saved one, which is not the
    /// case when an already blocked line is restored. The line then blinks seven times, two frames
    /// off and two on, and the cutscene cue runs with the blocking id.
    /// </summary>
    IEnumerator HandleImpediment(int id = -1) {
        state = State.Impeded;

        bool newImpediment = true;
        PlayerData.UnlockLineInfo data = PlayerData.instance.GetUnlockLineInfo();

        if(data.offset == currentOffset) {
            newImpediment = false;
        }

        if(newImpediment) {
            StartCoroutine(controller.cam.PanTo(gameObject, true, true, false)); // Just the x-axis for now because UI cam looks odd
            yield return new WaitForSeconds(0.25f); // Give you a chance to see it 
        }

        var flickerCount = 7;
        var rootCG = root.GetComponent<CanvasGroup>();
        for(int i=0; i<flickerCount; i++) {
            rootCG.alpha = 0f;
            yield return null;
            yield return null;
            rootCG.alpha = 1f;
            yield return null;
            yield return null;
        }

        yield return new WaitForSeconds(0.25f); // Time to respect the tutorial

        yield return StartCoroutine(CutsceneManager.instance.OnCutsceneCue(CutsceneManager.CutsceneCue.GalaxyUI_UnlockLineImpeded, id));
    }
    private float currentOffset {
        get { return rect.anchoredPosition.x; }
        set { SetOffset(value); }
    }

    private void SetOffset(float newPos) {
        rect.anchoredPosition = new Vector2(newPos, rect.anchoredPosition.y);
         if(Event_UnlockLine_Moved != null) { Event_UnlockLine_Moved(); }
    }
    /// <summary>
    /// furthestX starts at 0, so maxOffset is never below maxOffsetBuffer even with no challenges
    /// to the right.
    /// </summary>
    private void RefreshFromChallengeControls() {
        obstacles.Clear();
        float furthestX = 0f; // Challenge Control coordinates rather than unlock line (used for the end stopper)
        foreach(ChallengeControl control in controller.challengeControls.Values) {
            if(control.impedeUnlockline && (control.buttonState < ChallengeControl.ButtonStateEnum.unlocked)) {
                obstacles.Add(control);
            }
            furthestX = Mathf.Max(furthestX, control.transform.localPosition.x);
        }
        maxOffset = furthestX + maxOffsetBuffer ;
    }
    /// <summary>
    /// With the defaults, the blend runs from 48.75 to 257.5 units. A 153.125 unit move gives t =
    /// 0.5, a lerp speed of 0.1125 and a threshold of 3. Shorter moves clamp to fast, longer ones
    /// to slow.
    /// </summary>
    private void CalculateMovementSpeeds() {
        var maxDist = starPushDist + (starDist * 2 * additionalStarMultiplier); // Star dist is because it will have two stars to process at about the same time
        var currDist = Mathf.Abs(rect.localPosition.x - targetOffset);
        var distT = Mathf.InverseLerp(starDist * additionalStarMultiplier, maxDist, currDist);

        currentLerpSpeed = Mathf.Lerp(lerpSpeedFast, lerpSpeedSlow, distT);
        currentThreshold = Mathf.Lerp(thresholdFast, thresholdSlow, distT);
    }
    private IEnumerator WaitForChallengeControlInit() {
        while(controller.challengeControls.Count == 0) {
            yield return null;
        }
    }

    /// <summary>
    /// The variation and its AudioSource are kept only if the play call returned a result;
    /// otherwise UpdateMovingSound does nothing.
    /// </summary>
    private void StartMovingSound() {
        var playResult = MasterAudio.PlaySound3DFollowTransform(unlockLineMoving, transform);
        if(playResult != null) {
            movingVar = playResult.ActingVariation;
            movingSource = movingVar.VarAudio;
        }
    }

    /// <summary>
    /// Speed is mapped through the curves to pitch and volume; 0 is sent just before stopping.
    /// </summary>
    private void UpdateMovingSound(float speed) {
        if(movingSource == null) { return; }
        movingSource.pitch = stepVSPitch.Evaluate(speed);
        movingVar.AdjustVolume(stepVSVol.Evaluate(speed));
    }

    private void StopMovingSound() {
        StartCoroutine(StopMovingSoundAfterFX());
    }
    /// <summary>
    /// A realtime wait, so the sound tail is not stretched by time scale.
    /// </summary>
    private IEnumerator StopMovingSoundAfterFX() {
        yield return new WaitForSecondsRealtime(delayForFX);
        ForceStopMovingSound();
    }
    /// <summary>
    /// Also called from OnDisable, so a disabled line never leaves its moving sound running.
    /// </summary>
    private void ForceStopMovingSound() {
        if(movingVar != null) {
            movingVar.Stop();
        }
        movingSource = null;
        movingVar = null;
    }
}
