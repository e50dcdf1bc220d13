/*
 * Renders the attempt timer, the live and completed lap times, previous attempt times and previous
 * lap times. On a new level it waits for the challenge's init-complete event, then subscribes,
 * caches the manager and the player's RacerInfo, and shows only the containers that fit the race
 * format. Update ticks the attempt timer and the live lap row. Lap lists are rebuilt at end of
 * frame on lap updates and restarts, and at once when the objective UI appears.
 * allowLapTimerUpdate gates the live row: it becomes true after a restart and false once the
 * objective UI appears.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Timings : MonoBehaviour {
    [Header("Colours")]
    public Color colBestValid   = Color.white;
    public Color colBestInvalid = Color.yellow;
    public Color colValid       = Color.yellow;
    public Color colInvalid     = Color.yellow;

    [Header("Attempt Time")]
    public TMPro.TextMeshProUGUI AttemptTime;
    public FeedbackPulse AttemptTimePulse;

    [Header("Lap Times")]
    public GameObject LapTimesCont;
    public GameObject[] LapTimes;
    public TMPro.TextMeshProUGUI[] LapTimeLabels;
    /// <summary>
    /// Holds the number of lap rows to show, taken from _LapsRequired. Rows at that index or above
    /// are hidden.
    /// </summary>
    private int LapTimesShowCount; // config

    [Header("Previous Attempt Times")]
    public GameObject PrevAttemptTimesCont;
    public GameObject[] PrevAttemptTimes;
    public TMPro.TextMeshProUGUI[] PrevAttemptTimeLabels;
    public AnimationCurve PrevAttemptTimeAlpha;

    [Header("Previous Lap Times")]
    public GameObject PrevLapTimesCont;
    public GameObject[] PrevLapTimes;
    public TMPro.TextMeshProUGUI[] PrevLapTimeLabels;
    public AnimationCurve PrevLapTimeAlpha;

    // Management
    private ChallengeManager challengeManager;
    private ChallengeManager.RacerInfo racerInfo;

    // Laps
    public Color colLapTimeCounter;
    public Color colLapTimeBest;
    public Color colLapTimeValid;
    public Color colUntouched;

    // Misc
    private bool allowLapTimerUpdate = false;

    void Awake() {
        // Starts from zeroed labels and every container active, before any race-format
        // configuration is applied.
        Reset();
        SubscribeEvents();
    }

    void OnDestroy() {
        UnsubscribeEvents();
    }

    void SubscribeEvents() {
        RenderRigManager.Event_RenderRigManager_NewLevel += OnNewLevel;
        RenderRigManager.Event_RenderRigManager_UnloadingLevel += Reset;
    }

    void UnsubscribeEvents() {
        RenderRigManager.Event_RenderRigManager_NewLevel -= OnNewLevel;
        RenderRigManager.Event_RenderRigManager_UnloadingLevel -= Reset;
    }

	void OnNewLevel() {
        // Defers the rest of setup to the init-complete event. The handler subscribes once per
        // level and unsubscribes itself when it fires.
        ChallengeManager.instance.Event_ChallengeManager_ChallengeInitComplete += OnChallengeManagerReady;
	}

    void OnChallengeManagerReady() {
        // Stop listening
        ChallengeManager.instance.Event_ChallengeManager_ChallengeInitComplete -= OnChallengeManagerReady;

        // Gain relevent references
        ChallengeManager.instance.Event_ChallengeManager_PlayerLapDataUpdated += UpdateLapTimesDelayed;
        ChallengeManager.instance.Event_ChallengeManager_ChallengeObjectiveUI += OnObjectiveUI;
        ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted += OnPlayerRestarted;
        ChallengeManager.instance.Event_ChallengeManager_PlayerTimeExtended += OnTimeExtended;
        // Once challengeManager is set, Update begins ticking the timers.
        challengeManager = ChallengeManager.instance;
        racerInfo = challengeManager.GetRacerInfo(GameManager.instance.player);

        // Configure based on race format
        ConfigureRaceFormat();
    }

    /// <summary>
    /// Three independent switches decide the layout. XLaps and Endurance show the lap rows,
    /// Endurance also shows previous attempts, and UnlimitedLaps, TimeTrial, XLapsUnderY and
    /// GhostRace show previous laps. For example, _LapsRequired 3 with five LapTimes rows hides
    /// rows 3 and 4. Only Reset makes them visible again.
    /// </summary>
    void ConfigureRaceFormat() {
        // Lap Times
        switch (challengeManager.raceFormat) {
            case ChallengeManager.RaceFormat.XLaps:
            case ChallengeManager.RaceFormat.Endurance:
                LapTimesCont.SetActive(true);

                LapTimesShowCount = challengeManager.challenge._LapsRequired;
                for (int i = 0; i < LapTimes.Length; ++i) {
                    if (i >= LapTimesShowCount) {
                        LapTimes[i].SetActive(false);
                    }
                }
            break;
            default: LapTimesCont.SetActive(false); break;
        }

        // Previous Attempt Times
        switch (challengeManager.raceFormat) {
            case ChallengeManager.RaceFormat.Endurance:
                PrevAttemptTimesCont.SetActive(true);

                // Previous rows start hidden; UpdateLapTimes turns them on one at a time as
                // entries fill them.
                foreach (GameObject p in PrevAttemptTimes) {
                    p.SetActive(false);
                }
            break;
            default: PrevAttemptTimesCont.SetActive(false); break;
        }

        // Previous Lap Times
        switch (challengeManager.raceFormat) {
            case ChallengeManager.RaceFormat.UnlimitedLaps:
            case ChallengeManager.RaceFormat.TimeTrial:
            case ChallengeManager.RaceFormat.XLapsUnderY:
            case ChallengeManager.RaceFormat.GhostRace:
                PrevLapTimesCont.SetActive(true);

                foreach (GameObject p in PrevLapTimes) {
                    p.SetActive(false);
                }
            break;
            default: PrevLapTimesCont.SetActive(false); break;
        }
    }

    /// <summary>
    /// A restart re-enables the live lap row and schedules a list rebuild for the end of the frame.
    /// </summary>
    void OnPlayerRestarted() {
        allowLapTimerUpdate = true;

        UpdateLapTimesDelayed();
    }

    void OnObjectiveUI() {
        allowLapTimerUpdate = false;

        UpdateLapTimes();
    }

    void OnTimeExtended() {
        AttemptTimePulse.Pulse();
    }

    /// <summary>
    /// Also serves as the unload handler. It sets every label to zero time and its default colour,
    /// and reactivates all containers and rows, undoing ConfigureRaceFormat.
    /// </summary>
    void Reset() {
        string zeroTime = GameManager.FormatTime(0.0f);
        AttemptTime.text = zeroTime;
        foreach (TMPro.TextMeshProUGUI t in LapTimeLabels)  t.text = zeroTime;
        foreach (TMPro.TextMeshProUGUI t in PrevAttemptTimeLabels) t.text = zeroTime;
        foreach (TMPro.TextMeshProUGUI t in PrevLapTimeLabels) t.text = zeroTime;

        AttemptTime.color = colValid;
        foreach (TMPro.TextMeshProUGUI t in LapTimeLabels)  t.color = colUntouched;
        foreach (TMPro.TextMeshProUGUI t in PrevAttemptTimeLabels) t.color = colValid;
        foreach (TMPro.TextMeshProUGUI t in PrevLapTimeLabels) t.color = colValid;

        LapTimesCont.SetActive(true);
        foreach (GameObject t in LapTimes)  t.SetActive(true);

        PrevAttemptTimesCont.SetActive(true);
        foreach (GameObject t in PrevAttemptTimes) t.SetActive(true);

        PrevLapTimesCont.SetActive(true);
        foreach (GameObject t in PrevLapTimes) t.SetActive(true);
    }

    void Update() {
        if (challengeManager) {
            UpdateAttemptTimer();
            UpdateLapTimer();
        }
    }

    void UpdateAttemptTimer() {
        // The attempt timer freezes at its last value while the racer is not alive.
        if (racerInfo.racer.isAlive) {
            AttemptTime.text = GameManager.FormatTime(challengeManager.GetTimerDisplayValue());
        }
    }

	void UpdateLapTimer() {
		// Row 0 is the live counter. It shows the current lap time while racing and the overall
		// timer value otherwise, but only when the lap container is visible, updates are allowed,
		// the racer is alive and the challenge is Active.
		if (LapTimesCont.activeSelf && allowLapTimerUpdate && racerInfo.racer.isAlive && challengeManager.challengeState == ChallengeManager.ChallengeState.Active) {
			if (racerInfo.racingState == ChallengeManager.RacerInfo.RacingState.Racing) {
				LapTimeLabels[0].text = GameManager.FormatTime(challengeManager.GetCurrentLapTime());
			}
			else {
				LapTimeLabels[0].text = GameManager.FormatTime(challengeManager.GetTimerDisplayValue());
			}

			LapTimeLabels[0].color = colLapTimeCounter;
		}
	}

	void UpdateLapTimes() {
        List<float> lapTimes = racerInfo.GetDisplayLapTimes();
        int fastestLap = racerInfo.fastestLap;
        List<float> attemptTimes = racerInfo.GetDisplayAttemptTimes();

		// Laps
        if (LapTimesCont.activeSelf) {
            foreach (TMPro.TextMeshProUGUI lt in LapTimeLabels) {
                lt.text = GameManager.FormatTime(0.0f);
                lt.color = colUntouched;
            }

			// Completed laps normally start below the live counter at row 1. In ObjectiveUI, or
			// when the racer is dead with every required lap recorded, there is no live lap, so
			// they start at row 0.
			int row; // this is annoying
			if (challengeManager.challengeState == ChallengeManager.ChallengeState.ObjectiveUI || 
			    (!racerInfo.racer.isAlive && lapTimes.Count == LapTimesShowCount)
			   ) {
			    row = 0;
			}
			else {
				row = 1;
			}

            // Fills rows newest lap first. With 3 laps and a start at row 1, rows 1, 2 and 3 get
            // laps 2, 1 and 0. Once the rows run out, the oldest laps are dropped.
            for (int i = lapTimes.Count - 1; i >= 0; --i) {
				LapTimeLabels[row].text = GameManager.FormatTime(lapTimes[i]);

                if (i == fastestLap) {
					LapTimeLabels[row].color = colLapTimeBest;
                }
                else {
					LapTimeLabels[row].color = colLapTimeValid;
                }

				row++;
                if (row >= LapTimes.Length) {
                    break;
                }
            }
        }

        // Attempts
        if (PrevAttemptTimesCont.activeSelf) {
            int row = 0;
            // Walks attempt times from index currentAttempt - 1 down to 0. Alpha fades by row:
            // with five rows, row 2 evaluates the curve at 0.4.
            for (int i = racerInfo.currentAttempt - 1; i >= 0; --i) {
                PrevAttemptTimes[row].SetActive(true);
                PrevAttemptTimeLabels[row].text = GameManager.FormatTime(attemptTimes[i]);

                Color c = colValid;
                c.a *= PrevAttemptTimeAlpha.Evaluate(row / (float)PrevAttemptTimes.Length);
                PrevAttemptTimeLabels[row].color = c;

                row++;
                if (row >= PrevAttemptTimes.Length) {
                    break;
                }
            }
        }

        // Purple laps
        if (PrevLapTimesCont.activeSelf) {
            bool bestLapPrinted = false;
            int row = 0;
            // With 4 rows, 10 laps and fastest lap 2, rows 0 to 2 get laps 9, 8 and 7. At row 3, i
            // jumps to 2, so the last row shows the fastest lap. If the fastest lap was already
            // printed, the order stays newest first.
            for (int i = lapTimes.Count - 1; i >= 0; --i) {
                // If not yet printed best lap, ensure best lap gets printed by
                // forcing the loop to go back to the index which holds the best lap
                if (!bestLapPrinted && row == PrevLapTimes.Length - 1) {
                    i = fastestLap;
                }

				PrevLapTimes[row].SetActive(true);
				TMPro.TextMeshProUGUI label = PrevLapTimeLabels[row];
                label.text = GameManager.FormatTime(lapTimes[i]);

                // Only XLapsUnderY can fail a lap, when its time exceeds _PassTime. Pass and best
                // together pick one of four colours.
                bool pass = !(challengeManager.raceFormat == ChallengeManager.RaceFormat.XLapsUnderY && lapTimes[i] > challengeManager.challenge._PassTime);
                bool isBest = (i == fastestLap);
                if (isBest) { bestLapPrinted = true; }

                Color c;
                if (pass) {
                    if (isBest) { c = colBestValid;   }
                    else        { c = colValid; }
                }
                else {
                    if (isBest) { c = colBestInvalid;   }
                    else        { c = colInvalid; }
                }

                c.a *= PrevLapTimeAlpha.Evaluate(row / (float)PrevLapTimes.Length);
                label.color = c;

                row++;
                if (row >= PrevLapTimes.Length) {
                    break;
                }
			}
		}
    }

    void UpdateLapTimesDelayed() {
        // Defers the rebuild to the end of the current frame instead of running it inside the
        // event handler.
        StartCoroutine(UpdateLapTimesDelayedCo());
    }

    IEnumerator UpdateLapTimesDelayedCo() {
        yield return new WaitForEndOfFrame();
		UpdateLapTimes();
    }
}
