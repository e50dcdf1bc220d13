/*
 * Runs one racing challenge in a Unity scene. A singleton MonoBehaviour loads a challenge row by
 * index, sets gravity, waits for the level load event, then builds lap progress nodes from the
 * registered track lines. It then walks the state machine Init → Intro → Active →
 * ObjectiveUI/Outro → Exiting. Track lines report crossings through NotifyRacerProgression, which
 * updates each racer's RacerInfo lap and attempt data. When the player finishes a lap, the run is
 * graded into a SuccessState, completion is saved, and HandleSuccessState may show the objective
 * screen. State, player and gravity changes reach listeners through the Broadcast events, and time
 * scale is set through GameManager, usually tweened.
 */
using UnityEngine;
using System.Collections;	// allows IEnumerator
using System.Collections.Generic; // allows List
using System.Linq; // Allows arraymethods

public class ChallengeManager : MonoBehaviour
{
	// --------------------------------------------------------------------------------
	// data
	// --------------------------------------------------------------------------------
	
	static ChallengeManager _instance;
	/// <summary>
	/// Returns the most recently awakened ChallengeManager; Awake destroys any earlier one.
	/// </summary>
	public static ChallengeManager instance
	{
		get{ return _instance; }
	}

	/// <summary>
	/// Row of the challenge table picked by challengeIndex. It supplies the race format, scene,
	/// gravity, pass times, laps required, leaderboard id, theme and rogue flag read throughout
	/// this class.
	/// </summary>
	public Google2u.ChallengesRow challenge;
	public RaceFormat raceFormat;
	public string sceneName = string.Empty;
	/// <summary>
	/// Multiplier last passed to SetGravity; world gravity is this times gravityStrength on the y
	/// axis.
	/// </summary>
	public float gravity;
	
	public delegate void Broadcast();
	
	/// <summary>
	/// Each event is raised only when a listener is attached. ChallengeStateChanged follows the
	/// state-specific event on every real state change.
	/// </summary>
	public event Broadcast Event_ChallengeManager_ChallengeStateChanged;
	public event Broadcast Event_ChallengeManager_ChallengeInitComplete;
	public event Broadcast Event_ChallengeManager_ChallengeIntro;
	public event Broadcast Event_ChallengeManager_ChallengeActive;
	public event Broadcast Event_ChallengeManager_ChallengeObjectiveUI;
	public event Broadcast Event_ChallengeManager_ChallengeOutro;
	public event Broadcast Event_ChallengeManager_ChallengeFinished;
	
	public event Broadcast Event_ChallengeManager_ObjectiveScreenEnabled;
	public event Broadcast Event_ChallengeManager_ObjectiveScreenDisabled;
	
	public event Broadcast Event_ChallengeManager_ChallengePassed;
	
	public event Broadcast Event_ChallengeManager_PlayerRunStarted;
	public event Broadcast Event_ChallengeManager_PlayerNewLap;
	public event Broadcast Event_ChallengeManager_PlayerLapDataUpdated;
	public event Broadcast Event_ChallengeManager_PlayerSetBestLap;
	public event Broadcast Event_ChallengeManager_PlayerSetBestAttempt;
	public event Broadcast Event_ChallengeManager_PlayerRestarted;
	public event Broadcast Event_ChallengeManager_PlayerFailed;
	public event Broadcast Event_ChallengeManager_PlayerDied;
	public event Broadcast Event_ChallengeManager_PlayerTimeExtended;
	
	public event Broadcast Event_ChallengeManager_UserRestarted;
	public event Broadcast Event_ChallengeManager_UserKeepPlaying;
	public event Broadcast Event_ChallengeManager_UserFinish;
	public event Broadcast Event_ChallengeManager_UserQuit;
	
	public event Broadcast Event_ChallengeManager_GravityChanged;
	
	/// <summary>
	/// Sets how attempt scores compare. TimeLimit attempts store time left, so larger wins; every
	/// other format stores elapsed time, so smaller wins. GetBestAttempt uses this to choose Max or
	/// Min.
	/// </summary>
	public static ScoreOrdering GetRaceFormatScoreOrder(RaceFormat format)
	{
		switch (format)
		{
		case RaceFormat.TimeLimit:
			return ScoreOrdering.LargerIsBetter;
		default:
			return ScoreOrdering.SmallerIsBetter;
		}
	}
	
	/// <summary>
	/// -1 means no challenge is chosen; ConfigureChallenge and Init both return early while it is
	/// negative.
	/// </summary>
	private int _challengeIndex = -1;
	public int challengeIndex
	{
		get{ return _challengeIndex; }
		// Setting the index reloads the challenge data at once, so InitChallenge must run before
		// anything reads challenge or raceFormat.
		private set
		{
			_challengeIndex = value;
			ConfigureChallenge();
		}
	}
	
	/// <summary>
	/// A leaderboard id of -1 in the row marks a challenge without a leaderboard.
	/// </summary>
	public bool isLeaderboard
	{
		get{ return challenge._Leaderboard != -1; }
	}
	
	private ChallengeState _challengeState;
	public ChallengeState challengeState
	{
		get{ return _challengeState; }
		// Only a real change runs ConfigureChallengeState. Assigning the current state again
		// raises no events and starts no coroutine.
		private set
		{
			if (_challengeState != value)
			{
				_challengeState = value;
				ConfigureChallengeState();
			}
		}
	}
	
	/// <summary>
	/// The order matters: GetTimerDisplayValue tests &gt;= ObjectiveUI, so Outro and Exiting also
	/// count as finished.
	/// </summary>
	public enum ChallengeState
	{
		Init,
		Intro,
		Active,
		ObjectiveUI,
		Outro,
		Exiting
	}
	
	/// <summary>
	/// Highest grade reached this session; SetSuccessState only ever raises it.
	/// </summary>
	private SuccessState _successState;
	public SuccessState successState
	{
		get{ return _successState; }
		private set{ _successState = value; }
	}

	/// <summary>
	/// Values are cast straight from the row's _RaceFormat integer, so this order must match the
	/// data (UnlimitedLaps is 0, Cinematic is 9).
	/// </summary>
	public enum RaceFormat
	{
		UnlimitedLaps,
		TimeTrial,
		XLapsUnderY,
		Tutorial,
		TimeLimit,
		ReachTheFinish,
		Endurance,
		XLaps,
		GhostRace,
		Cinematic,
	}
	
	public enum ScoreOrdering
	{
		LargerIsBetter,
		SmallerIsBetter,
	}
	
	/// <summary>
	/// Ordered grades whose integer value is the star count (Passed = 1, Passed3 = 3).
	/// HandleSuccessState compares it as stars and SaveChallengeCompletion stores it that way; the
	/// &lt; and &gt; tests depend on this order.
	/// </summary>
	public enum SuccessState
	{
		NotYetPassed,
		Passed,
		Passed2,
		Passed3,
	}
	
	/// <summary>
	/// Saved record for this challenge, read in ConfigureChallenge. HandleSuccessState compares the
	/// run's stars with its starsAwarded and starsAvailable.
	/// </summary>
	PlayerData.ChallengeDataRecord oldData;
	
	// --------------------------------------------------------------------------------
	// Init
	// --------------------------------------------------------------------------------
	
	public float timeExtension = 5.0f;
	/// <summary>
	/// Every registered racer, the player included. Each gets its own copy of the lap progress
	/// nodes in Init.
	/// </summary>
	List<RacerInfo> racers = new List<RacerInfo>();
	/// <summary>
	/// Track lines, kept sorted by type in RegisterTrackLine; Init turns them into the lap node
	/// sequence.
	/// </summary>
	List<TrackLine> trackLineScripts = new List<TrackLine>();
	/// <summary>
	/// RacerInfo for GameManager's player object. It is assigned at the end of Init and is null
	/// before then, which the accessors check.
	/// </summary>
	RacerInfo player;
	
	/// <summary>
	/// Seconds after the player dies before DelayedAutoRestart restarts the run, if the player is
	/// still dead.
	/// </summary>
	private const float deathAutoRestartDelay = 1.5f;
	
	/// <summary>
	/// Scales the table's gravity value: _Gravity 1 gives (0, -10), 0.5 gives (0, -5), and 0 turns
	/// gravity off.
	/// </summary>
	private const float gravityStrength = -10.0f;   // constant
	
	/// <summary>
	/// Whether IntroSequence shows the objective screen; it is computed in ConfigureChallenge.
	/// </summary>
	private bool _showObjUIOnIntro = true;
	public bool showObjUIOnIntro
	{
		get{ return _showObjUIOnIntro; }
		private set{ _showObjUIOnIntro = value; }
	}
	
	/// <summary>
	/// Subscribes before the level finishes loading. OnLevelManagerLoadComplete removes the
	/// handler, so Init runs once per enable.
	/// </summary>
	private void OnEnable ()
	{
		// we need the singleton pattern for the LevelManager load event
		LevelManager.instance.Event_LevelManager_LoadComplete += OnLevelManagerLoadComplete;
	}
	
	/// <summary>
	/// Disabling the old instance first runs its OnDisable, which resets time scale and gravity,
	/// and then its GameObject is destroyed.
	/// </summary>
	void Awake()
	{
		// this enforces the singleton pattern, so there can only be one instance of ChallengeManager at all times
		// thanks to:  http://wiki.unity3d.com/index.php/Singleton
		if (_instance != null && _instance != this)
		{
			_instance.enabled = false;
			DestroyImmediate(_instance.gameObject);
		}
		_instance = this;
	}

	/// <summary>
	/// Leaving the challenge restores normal time scale and zero gravity. SetGravity(0) also raises
	/// GravityChanged.
	/// </summary>
	private void OnDisable()
	{
		UnsubscribeEvents();
		
		GameManager.instance.SetTimeScale(1.0f);
		SetGravity(0.0f);
	}
	
	/// <summary>
	/// Removes the one handler added in OnLevelManagerLoadComplete.
	/// </summary>
	private void UnsubscribeEvents()
	{
		// we need the singleton pattern for these events because it's possible they'll get called on object destruction when OnDisable isn't fired
		instance.Event_ChallengeManager_PlayerRestarted -= ResetChallenge;
	}
	
	/// <summary>
	/// Runs once after the level loads. From then on, each player restart runs ResetChallenge,
	/// which reapplies gravity and theme. Init is started as a coroutine because it waits a frame.
	/// </summary>
	private void OnLevelManagerLoadComplete()
	{
		LevelManager.instance.Event_LevelManager_LoadComplete -= OnLevelManagerLoadComplete;
		instance.Event_ChallengeManager_PlayerRestarted += ResetChallenge;
		
		StartCoroutine(Init());
	}
	
	// --------------------------------------------------------------------------------
	// Main methods
	// --------------------------------------------------------------------------------
	
	private void Update ()
	{
		// In TimeLimit, each frame kills any living racer whose current lap has run past its
		// limit. For example, a lap started at 10 s with a 30 s limit is killed once Time.time
		// passes 40.
		if (challengeState == ChallengeState.Active)
		{
			switch (raceFormat)
			{
				case RaceFormat.TimeLimit:
				{
					foreach(RacerInfo r in racers)
					{
						if (r.racer.isAlive)
						{
							if (Time.time - r.currentLapStartTime > r.timeLimit)
							{
								NotifyDeath(r.racer.gameObject);
							}
						}
					}
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Sets the index, which configures the challenge synchronously through the property setter.
	/// </summary>
	public void InitChallenge(int index)
	{
		challengeIndex = index;
	}
	
	/// <summary>
	/// Copies the selected row's settings into fields; it does nothing while the index is the unset
	/// -1.
	/// </summary>
	private void ConfigureChallenge()
	{
		if (challengeIndex < 0)
		{
			return;
		}
		
		// get current challenge
		challenge = GameManager.instance.challenges.GetRow((Google2u.Challenges.rowIds) challengeIndex);
			
		raceFormat = (RaceFormat) challenge._RaceFormat;
		
		// permanent
		sceneName = challenge._SceneName;
		SetGravity(challenge._Gravity);
		
		// Read here once; HandleSuccessState later compares the run's stars against it.
		oldData = PlayerData.instance.GetChallengeDataRecord(challengeIndex);
		
		// The intro screen shows only when all four hold: the row does not suppress it; the
		// challenge has no leaderboard or its saved record is still Incomplete; no debug level
		// override is active; and the format is not Cinematic.
		showObjUIOnIntro = challenge._SupressObjectiveUIOnIntro == false &&
			(!isLeaderboard || oldData.completionState == PlayerData.ChallengeDataRecord.CompletionState.Incomplete) &&
			GameManager.debugLevelLoadOverrideActive == false &&
			raceFormat != RaceFormat.Cinematic;
	}
	
	/// <summary>
	/// Handler for PlayerRestarted. It reapplies the row's gravity and, when the row names a theme,
	/// fades to that theme over 0.5 s.
	/// </summary>
	public void ResetChallenge()
	{
		SetGravity(challenge._Gravity);
		
		if (challenge._Theme != string.Empty)
		{
			ThemeManager.instance.LerpToTheme(challenge._Theme, 0.5f, false);
		}
	}
	
	/// <summary>
	/// Gives 2D and 3D physics the same gravity vector, then notifies listeners.
	/// </summary>
	public void SetGravity(float g)
	{
		gravity = g;
		
		var gravityVector = new Vector2(0.0f, gravity * gravityStrength);
		Physics2D.gravity = gravityVector;
		Physics.gravity = gravityVector;
		
		// broadcast
		if (Event_ChallengeManager_GravityChanged != null)
			Event_ChallengeManager_GravityChanged();
	}
	
	/// <summary>
	/// Raises the event for the new state, then the generic state-changed event. Entering Intro
	/// also starts IntroSequence, and Init raises only the generic event.
	/// </summary>
	private void ConfigureChallengeState()
	{
		switch (challengeState)
		{
			case ChallengeState.Init:
				break;
				
			case ChallengeState.Intro:
				if (Event_ChallengeManager_ChallengeIntro != null)
					Event_ChallengeManager_ChallengeIntro();
				
				StartCoroutine(IntroSequence());
				break;
				
			case ChallengeState.Active:
				if (Event_ChallengeManager_ChallengeActive != null)
					Event_ChallengeManager_ChallengeActive();
				
				break;
			case ChallengeState.ObjectiveUI:
				if (Event_ChallengeManager_ChallengeObjectiveUI != null)
					Event_ChallengeManager_ChallengeObjectiveUI();
				break;
			case ChallengeState.Outro:
				if (Event_ChallengeManager_ChallengeOutro != null)
					Event_ChallengeManager_ChallengeOutro();
				break;
				
			case ChallengeState.Exiting:
				if (Event_ChallengeManager_ChallengeFinished != null)
					Event_ChallengeManager_ChallengeFinished();
				break;
		}
		
		if (Event_ChallengeManager_ChallengeStateChanged != null)
			Event_ChallengeManager_ChallengeStateChanged();
	}
	
	/// <summary>
	/// Runs after the grade rises. It plays the success cutscene, then decides whether to show the
	/// objective screen, whether the player may keep playing, and whether to start the next run or
	/// go to the outro. nextRunDone stops NextRun from being called twice when the player chooses
	/// Continue.
	/// </summary>
	private IEnumerator HandleSuccessState()
	{
		bool nextRunDone = false;
		
		yield return StartCoroutine(SuccessSequence());
		
		bool showObjectiveUI = true;
		bool allowPlayerToContinue = false;
		
		// Star count for this run; for example, Passed2 gives 2.
		int currentStarsAwarded = (int)successState;
		
		if (raceFormat == RaceFormat.Cinematic)
		{
			// Cinematics skip the screen logic and go straight to Outro, which the end of this
			// method turns into ExitChallenge.
			challengeState = ChallengeState.Outro;
		}
		else
		{

			#region check logic
			// The tutorial is just a placeholder
			if (raceFormat == RaceFormat.Tutorial)
			{
				// A Tutorial is exited from UpdateSuccessState, so no screen is shown here.
				showObjectiveUI = false;
			}
			
			// leaderboard events don't count stars
			else if (isLeaderboard && currentStarsAwarded <= oldData.starsAwarded)
			{
				// A leaderboard challenge with no more stars than saved shows no screen, and the
				// player keeps racing for a better score.
				showObjectiveUI = false;
			}

			// This is used to determine overall game progress and doesn't consider score
			else if (currentStarsAwarded <= oldData.starsAwarded)
			{
				// allow player to keep playing if they've only mastered 2 out of 3 stars
				if (currentStarsAwarded < oldData.starsAvailable)
				{
					// If stars were saved 2 of 3 and this run earns 2, no screen is shown. If 3 of
					// 3 were saved and this run earns 3, the screen is shown because nothing is
					// left to earn.
					showObjectiveUI = false;
				}
			}
			
			else
			{
				// A new best star count normally shows the screen, but not while GameManager is
				// writing ghost data to disk.
				if (GameManager.instance.writeGhostDataToDisk)
				{
					showObjectiveUI = false;
				}
			}
			#endregion
			
			// check if the player is allowed to continue the challenge after completeion
			if (showObjectiveUI == true)
			{
				if (isLeaderboard == true)
				{
					// Continue is offered for leaderboard challenges, or while stars are still
					// short of those available, such as 2 of 3.
					allowPlayerToContinue = true;
				}
				else if (currentStarsAwarded < oldData.starsAvailable)
				{
					allowPlayerToContinue = true;
				}
			}
			
			// run ended, increment the lap counter
			if (showObjectiveUI == false ||
				raceFormat == RaceFormat.UnlimitedLaps ||
				raceFormat == RaceFormat.XLapsUnderY ||
				raceFormat == RaceFormat.XLaps)
			{
				// Lap formats start the next run here every time. Other formats do so here only
				// when no screen is shown; otherwise they wait until the player picks Continue.
				player.NextRun();
				nextRunDone = true;
			}
			
			if (showObjectiveUI == true)
			{
				// Entering ObjectiveUI raises its event, and time scale eases to 0 over 0.4 s
				// while the screen is up.
				challengeState = ChallengeState.ObjectiveUI;
				
				SetSlowPause(true);
				ShowObjectiveScreen(true, allowPlayerToContinue ? ObjectiveUIController.DisplayContext.ChallengeSuccessWithContinue : ObjectiveUIController.DisplayContext.ChallengeSuccess);
				
				// Waits for a button callback. Begin, or Quit on a success screen, sets true;
				// Continue sets false. ShowObjectiveScreen(true) reset the value to null first.
				yield return new WaitUntil( () => ObjectiveUI_Result != null );
				
				ShowObjectiveScreen(false);
				
				if (ObjectiveUI_Result == true)
				{
					// True means finish, so the state moves to Outro and the exit check below runs
					// ExitChallenge.
					challengeState = ChallengeState.Outro;
				}
				else
				{
					if (!nextRunDone)
					{
						player.NextRun();
					}
					
					// Continuing returns to Active, then forces the quit-level tutorial cutscene.
					challengeState = ChallengeState.Active;
					
					yield return StartCoroutine(CutsceneManager.instance.ForceCutscene("QuitLevelTutorial"));
				}
				
				// make sure the UI is hidden before changing the timescale
				yield return new WaitForSecondsRealtime(0.1f);
				// The wait above uses real time because time scale is near 0 here.
				SetSlowPause(false);
				
			}
			else
			{
				// Without the screen, the racing UI's objective panel still refreshes its
				// completion display.
				var racingUI = CUL.UI.UINavigationController.Instance.CachedUIViews["RacingUI"].GetComponent<RacingUIController>();
				StartCoroutine(racingUI.objectiveUI.UpdateCompletionState());
			}
		}
		
		if (challengeState == ChallengeState.Outro)
		{
			yield return new WaitForSecondsRealtime(0.2f);	// this ensures the animation has time to trigger before outro cutscene
			// A realtime wait, so it still elapses while time scale is low.
			ExitChallenge();
		}
		else if (raceFormat == RaceFormat.Endurance)
		{
			// Endurance runs one attempt at a time. After the screen the run restarts; without the
			// screen, the racer's own NotifyDeath is called.
			if (showObjectiveUI == true)
			{
				player.NotifyRestartRun();
			}
			else
			{
				player.racer.NotifyDeath();
			}
		}
	}
	
	/// <summary>
	/// The intro runs in a fixed order: a short pause, the challenge's intro cutscene, tutorial
	/// cutscenes, the optional objective screen, another pause, then BeginChallenge. WaitForSeconds
	/// here runs on scaled time.
	/// </summary>
	private IEnumerator IntroSequence()
	{
		yield return new WaitForSeconds(0.4f);

		// start the cinematic going
		yield return StartCoroutine(CutsceneManager.instance.OnCutsceneCue(CutsceneManager.CutsceneCue.Challenge_Intro, challengeIndex));
		
		// Tutorials appear at this point in the intro movie, BEFORE the player enters the stage.
		yield return StartCoroutine(CallTutorialCutscenes());
		
		if (showObjUIOnIntro)
		{
			ShowObjectiveScreen(true, ObjectiveUIController.DisplayContext.ChallengeIntro);
			// Any button result ends this wait; its value is not checked.
			yield return new WaitUntil( () => ObjectiveUI_Result != null );
			ShowObjectiveScreen(false);
		}
		
		yield return new WaitForSeconds(0.4f);

		BeginChallenge();
	}
	
	/// <summary>
	/// Active is set before racers are reconfigured, so the spawn FX check in ConfigureNextRun sees
	/// Active. forceReset puts lap formats into RollingStart.
	/// </summary>
	private void BeginChallenge()
	{
		challengeState = ChallengeState.Active;
		
		foreach(RacerInfo r in racers)
		{
			r.ConfigureNextRun(true);
		}
	}
	
	/// <summary>
	/// The rogue flag is on when it is not -1. Otherwise, one tutorial plays for each zone type
	/// present in the scene, boost first.
	/// </summary>
	private IEnumerator CallTutorialCutscenes()
	{
		// tutorials are skipped in rogue mode levels
		if (challenge._RogueMode != -1)
		{
			yield break;
		}
		
		if(FindObjectOfType<BoostZone>())
		{
			// Boost tutorial
			yield return StartCoroutine(CutsceneManager.instance.ForceCutscene("BoostTutorial"));
		}
		if(FindObjectOfType<NoThrustZone>())
		{
			// no thrust tutorial
			yield return StartCoroutine(CutsceneManager.instance.ForceCutscene("NoThrustTutorial"));
		}
	}
	
	/// <summary>
	/// Time scale is 0 during the success cutscene and is set to 1 afterwards, whatever it was
	/// before.
	/// </summary>
	private IEnumerator SuccessSequence()
	{
		GameManager.instance.SetTimeScale(0f);
		yield return StartCoroutine(CutsceneManager.instance.OnCutsceneCue(CutsceneManager.CutsceneCue.Challenge_Success, challengeIndex));
		GameManager.instance.SetTimeScale(1f);
		
	}

	/// <summary>
	/// Slows to 0.15 over 0.5 s for the outro cutscene, eases back to 1, then waits 0.3 s of scaled
	/// time before the caller moves on to Exiting.
	/// </summary>
	private IEnumerator OutroSequence()
	{
		SetSlowMo(true);
		yield return StartCoroutine(CutsceneManager.instance.OnCutsceneCue(CutsceneManager.CutsceneCue.Challenge_Outro, challengeIndex));
		
		SetSlowMo(false);
		yield return new WaitForSeconds(0.3f);
	}
	
	/// <summary>
	/// Racers registered after the node copy below get no lap nodes. The method ends by finding the
	/// player and entering Intro.
	/// </summary>
	private IEnumerator Init()
	{
		if (challengeIndex < 0)
		{
			Debug.Log("WARNING: Challenge Manager Init called with no challenge set!");
			yield break;
		}
		
		// wait for sibling classes to init
		yield return new WaitForEndOfFrame();
		
		// build progress nodes
		List<LapProgressNode> nodes = new List<LapProgressNode>();
		// The nodes follow trackLineScripts, which are already sorted by type, and all start
		// unreached.
		foreach (TrackLine t in trackLineScripts)
		{
			nodes.Add( new LapProgressNode(t.trackLineType, false) );
		}
		
		// error checking
		if (raceFormat == RaceFormat.UnlimitedLaps)
		{
			// This only logs a warning; the challenge still runs.
			if (nodes.Count == 1)
			{
				if (nodes[0].type == TrackLine.TrackLineType.FinishLine)
				{
					Debug.Log("WARNING: UnlimitedLap events need more than just a Finish Line to function correctly!");
				}
			}
		}
		
		// ensure finish line node is last
		var finish = nodes.Find(x => x.type == TrackLine.TrackLineType.FinishLine);
		// NotifyRacerProgression records a lap when the finish node is matched, so the finish must
		// be last for the other lines to be crossed first. For example, [Finish, A, B] becomes [A,
		// B, Finish].
		if (finish != null)
		{
			nodes.Remove(finish);
			nodes.Add(finish);
		}
		else
		{
			Debug.Log("WARNING: There's no FinishLine!");
		}
		
		// copy nodes into RacerInfo objects
		foreach (RacerInfo r in racers)
		{
			foreach (LapProgressNode n in nodes)
			{
				// Each racer gets fresh node objects, so marking one racer's progress leaves the
				// others untouched.
				r.lapProgress.Add(new LapProgressNode(n.type, n.reached));
			}
		}
		
		// configure player
		player = FindRacerInfoByGameObject(GameManager.instance.player);

		// broadcast
		if (Event_ChallengeManager_ChallengeInitComplete != null)
			Event_ChallengeManager_ChallengeInitComplete();
		
		// Setting Intro runs ConfigureChallengeState, which starts IntroSequence.
		challengeState = ChallengeState.Intro;
	}
	
	// --------------------------------------------------------------------------------
	// Events
	// --------------------------------------------------------------------------------
	
	public void NotifyRacerProgression(GameObject racer, TrackLine line, float timeOffset = 0.0f)
	{
		// Called when a racer crosses a line. In lap formats, the first finish crossing from
		// RollingStart only starts racing. Otherwise, the crossing is matched against the first
		// unreached node: a match marks it, and a matching finish records a lap. timeOffset counts
		// physics steps and is scaled in AddLapTime.
		RacerInfo rInfo = FindRacerInfoByGameObject(racer);
		if (rInfo == null)
		{
			Debug.Log("WARNING: Can't find racer!");
			return;
		}
		
		// transition from race-start to race-finish state
		if
		(
			raceFormat == RaceFormat.UnlimitedLaps ||
			raceFormat == RaceFormat.XLapsUnderY ||
			raceFormat == RaceFormat.XLaps ||
			raceFormat == RaceFormat.Endurance
		)
		{
			// From RollingStart, ConfigureNextRun with forceReset false keeps the laps and
			// switches to Racing, which starts the lap clock.
			if (rInfo.racingState == RacerInfo.RacingState.RollingStart &&
				line.trackLineType == TrackLine.TrackLineType.FinishLine)
			{
				rInfo.ConfigureNextRun();
				
				// Endurance (World Tour) handles times a little differently. Time for laps actually starts when the first lap is finished.
				if (raceFormat == RaceFormat.Endurance)
				{
					// For Endurance, the lap start moves back to eventStartTime, which Reset set
					// when the run was configured, so the first lap includes the rolling start.
					rInfo.currentLapStartTime = rInfo.eventStartTime;
				}
				return;
			}
		}
		
		// if this racer is progressing in line with the lap progress nodes, update the node's reached state
		for (int i = 0; i < rInfo.lapProgress.Count; ++i)
		{
			// skip on to the next lap progress node if this one has already been hit
			if (rInfo.lapProgress[i].reached == true) continue;
			
			// Only the first unreached node is compared, and the loop breaks after one step either
			// way. With nodes [A, B, Finish] and A reached, crossing B marks B, crossing Finish
			// clears all nodes, and crossing A again is ignored.
			if (rInfo.lapProgress[i].type == line.trackLineType)
			{
				rInfo.lapProgress[i].reached = true;
				
				// the last node of the lap progress is always going to be the Finish Line
				if (line.trackLineType == TrackLine.TrackLineType.FinishLine)
				{
					rInfo.AddLapTime(timeOffset);
					
					// Only the player's laps update stats and the grade.
					if (rInfo == player)
					{
						SendPlayerDataEvents();
						UpdateSuccessState();
					}
				}
				break;
			}
			else
			{
				// the lap progress wasn't in the correct sequence, so fail the lap
				
				// if not on final progress node, the lap is void so clear the nodes back to unreached and allow racer to replay lap 
				if (line.trackLineType == TrackLine.TrackLineType.FinishLine)
				{
					// Crossing the finish out of order resets every node, so the lap sequence
					// starts over. A wrong line that is not the finish is ignored.
					rInfo.ClearProgressNodes();
				}
				
				break;
			}
		}
	}
	
	/// <summary>
	/// Counts the run. When the player has an attempt for this run, it also records the
	/// no-left-turn stat and, in multi-lap formats, the no-collision stat.
	/// </summary>
	private void SendPlayerDataEvents()
	{
		if (PlayerData.instance)
		{
			// increment run count
			PlayerData.instance.IncrementRunsStat(1);
			
			if (player.GetCurrentAttempt() != null)
			{
				// write to NoLeftTurnAttempt stat
				PlayerData.instance.SetNoLeftTurnAttemptStat(player.racer.neverTurnedLeft);
				
				if (raceFormat == RaceFormat.XLaps ||
					raceFormat == RaceFormat.XLapsUnderY ||
					raceFormat == RaceFormat.Endurance)
				{
					// write to MultiLapDodgewall stat
					PlayerData.instance.SetMultiLapDodgewallStat(player.racer.noCollisions);
				}
			}
		}
	}
	
	/// <summary>
	/// Lets the line react, then adds timeExtension to the racer's limit; for example, 30 s becomes
	/// 35 s.
	/// </summary>
	public void NotifyTimeExtension(GameObject racer, TrackLine line)
	{
		line.OnTimeExtension();
		
		RacerInfo rInfo = FindRacerInfoByGameObject(racer);
		if (rInfo != null)
		{
			rInfo.timeLimit += timeExtension;
		}
		
		// Only the player's extension is broadcast.
		if (rInfo == player)
		{
			if (Event_ChallengeManager_PlayerTimeExtended != null)
				Event_ChallengeManager_PlayerTimeExtended();
				
		}
	}
	
	/// <summary>
	/// Grades the player after each recorded lap. Lap-time formats use the fastest lap, and a pass
	/// time of 0 turns its tier off, except that _PassTime 0 passes outright. With pass times
	/// 30/25/20 and a fastest lap of 24, the result is Passed2.
	/// </summary>
	private void UpdateSuccessState()
	{
		SuccessState newState = SuccessState.NotYetPassed;
		
		// process best lap for race-types that use best lap
		float fastestLap = player.GetFastestLapTime().Value;
		
		if (raceFormat == RaceFormat.UnlimitedLaps ||
			raceFormat == RaceFormat.TimeTrial ||
			raceFormat == RaceFormat.GhostRace
		)
		{
			if (challenge._PassTime3 != 0 && fastestLap < challenge._PassTime3)
				newState = SuccessState.Passed3;
			else if (challenge._PassTime2 != 0 &&  fastestLap < challenge._PassTime2)
				newState = SuccessState.Passed2;
			else if (challenge._PassTime == 0 || fastestLap < challenge._PassTime)
				newState = SuccessState.Passed;
			else
				newState = SuccessState.NotYetPassed;
		}
		else if (raceFormat == RaceFormat.XLapsUnderY || raceFormat == RaceFormat.XLaps)
		{
			// Multi-lap formats pass as soon as this run has an attempt. AddLapTime adds one only
			// after enough laps, or enough valid laps for XLapsUnderY.
			if (challenge._LapsRequired == 0)
			{
				Debug.Log("Warning! Laps required can't be 0.");
			}
			else
			{
				if (player.GetCurrentAttempt() != null)
				{
					// process passed state based on "how many laps are completed in XX time" (for X-laps under Y)
					newState = SuccessState.Passed;
				}
			}
		}
		else if (raceFormat == RaceFormat.Endurance)
		{
			if (player.GetCurrentAttempt() != null)
			{
				// Endurance grades the best attempt, not the current one, using the same
				// thresholds.
				float? totalEventTime = player.GetBestAttempt();
				
				if (challenge._PassTime3 != 0.0f && totalEventTime < challenge._PassTime3)
					newState = SuccessState.Passed3;
				else if (challenge._PassTime2 != 0.0f && totalEventTime < challenge._PassTime2)
					newState = SuccessState.Passed2;
				else if (challenge._PassTime == 0.0f || totalEventTime < challenge._PassTime)
					newState = SuccessState.Passed;
				else
					newState = SuccessState.NotYetPassed;
			}
		}
		else if (raceFormat == RaceFormat.TimeLimit)
		{
			newState = SuccessState.Passed;
		}
		else if (raceFormat == RaceFormat.Tutorial)
		{
			newState = SuccessState.Passed;
			// The exit coroutine starts before the grade below is stored.
			ExitChallenge();
		}
		else if ( raceFormat == RaceFormat.ReachTheFinish || raceFormat == RaceFormat.Cinematic)
		{
			newState = SuccessState.Passed;
		}
		
		SetSuccessState(newState);
	}
	
	/// <summary>
	/// Any passing grade may submit a leaderboard score and saves completion, even when it is no
	/// higher than before. Only a higher grade raises ChallengePassed and starts
	/// HandleSuccessState. Otherwise, a passing Endurance run, TimeTrial and GhostRace kill the
	/// racer and raise PlayerFailed; everything else moves to the next run.
	/// </summary>
	private void SetSuccessState(SuccessState newState)
	{
		// if run completed...
		if (newState > SuccessState.NotYetPassed)
		{
			UpdateScoring();
			SaveChallengeCompletion(newState);
		}
		
		if (successState < newState)
		{
			successState = newState;
			
			if (successState != SuccessState.NotYetPassed)
			{
				if (Event_ChallengeManager_ChallengePassed != null)
					Event_ChallengeManager_ChallengePassed();
				
				StartCoroutine(HandleSuccessState());
			}
		}
		else if (
			raceFormat == RaceFormat.Endurance && newState != SuccessState.NotYetPassed	||		// we're doing one run a time
			raceFormat == RaceFormat.TimeTrial								||	// allow attempt again if not satisfied with result
			raceFormat == RaceFormat.GhostRace									// allow attempt again if not satisfied with result
		)
		{
			// Endurance (World Tour): Stars are being awarded and the player is continuing, so kill the racer when they don't get anymore stars
			// TimeTrial: kill the racer to allow them to try again
			player.racer.NotifyDeath();
			if (Event_ChallengeManager_PlayerFailed != null)
				Event_ChallengeManager_PlayerFailed();
		}
		else
		{
			// run ended, increment the lap counter
			player.NextRun();
		}
	}

	public void NotifyRestart(GameObject racer = null)
	{
		// Null means the player.
		if (racer == null)
		{
			racer = GameManager.instance.player;
		}
		
		// UserRestarted is raised only for a living racer, meaning a chosen restart rather than
		// one after death.
		if (racer.GetComponent<Racer>().isAlive == true)
		{
			if (Event_ChallengeManager_UserRestarted != null)
				Event_ChallengeManager_UserRestarted();
		}
		
		RacerInfo rInfo = FindRacerInfoByGameObject(racer);
		if (rInfo != null)
		{
			// Reconfigures the run from scratch.
			rInfo.NotifyRestartRun();
		}
	}

	public void NotifyDeath(GameObject racer = null)
	{
		// Null means the player; a player death also schedules the automatic restart.
		if (racer == null)
		{
			racer = GameManager.instance.player;
		}
		
		// configure racerinfo
		RacerInfo rInfo = FindRacerInfoByGameObject(racer);
		if (rInfo != null)
		{
			rInfo.NotifyDeath();
		}
		
		// handle automatic retrys
		if (rInfo == player)
		{
			StartCoroutine(DelayedAutoRestart(deathAutoRestartDelay));
		}
	}
	
	private IEnumerator DelayedAutoRestart(float t)
	{
		yield return new WaitForSeconds(t);
		
		// Skips the restart if the player was already restarted during the delay, for example by
		// the restart button.
		if (!player.racer.isAlive)
		{
			player.NotifyRestartRun();
		}
	}
	
	/// <summary>
	/// Saves a Passed completion, then exits. If nothing was passed this session, the exit skips
	/// the outro.
	/// </summary>
	public void CompleteAndExitSilently()
	{
		ForceChallengeCompletion();
		ExitChallenge();
	}
	
	// --------------------------------------------------------------------------------
	// Accessors
	// --------------------------------------------------------------------------------
	
	public float GetCurrentLapTime()
	{
		// return current lap time
		if (player != null && challengeState == ChallengeState.Active && player.racingState == ChallengeManager.RacerInfo.RacingState.Racing)
		{
			// Returns 0 outside Active, or while the player is still in RollingStart.
			return Time.time - player.currentLapStartTime;
		}
		return 0.0f;
	}
	
	/// <summary>
	/// HUD timer value, never negative. Lap formats show elapsed lap time, frozen on the last lap
	/// once finished. TimeLimit counts down: with a 30 s limit, 12 s into the lap shows 18.
	/// Endurance shows time since the event started, then the sum of laps once finished.
	/// </summary>
	public float GetTimerDisplayValue()
	{
		float value = 0.0f;
		
		if (player == null)
		{
			return value;
		}
		
		value = GetCurrentLapTime();
		
		switch(raceFormat)
		{
			case RaceFormat.UnlimitedLaps:
			case RaceFormat.TimeTrial:
			case RaceFormat.XLapsUnderY:
			case RaceFormat.ReachTheFinish:
			case RaceFormat.XLaps:
			case RaceFormat.GhostRace:
			{
				// clamp timer when player has finished
				if (challengeState >= ChallengeState.ObjectiveUI && player.lapTimes.Count > 0)
				{
					value = player.lapTimes[player.lapTimes.Count - 1];
				}

				break;
			}
			case RaceFormat.TimeLimit:
			{
				if (challengeState == ChallengeState.Active)
				{
					value = player.timeLimit - (Time.time - player.currentLapStartTime);
				}
				else if (challengeState >= ChallengeState.ObjectiveUI && player.lapTimes.Count > 0)
				{
					value =  player.timeLimit - player.lapTimes[player.lapTimes.Count-1];
				}

				break;
			}
			case RaceFormat.Endurance:
			{
				if (challengeState == ChallengeState.Active)
				{
					value = Time.time - player.eventStartTime;
				}
				else if (challengeState >= ChallengeState.ObjectiveUI)
				{
					value = player.lapTimes.Sum();
				}

				break;
			}
		}
		
		// A countdown that ran past zero shows 0.
		return Mathf.Clamp(value, 0.0f, float.MaxValue);
	}
	
	// --------------------------------------------------------------------------------
	// Registration
	// --------------------------------------------------------------------------------
	
	public void RegisterTrackLine(TrackLine line)
	{
		// A duplicate type only logs a warning; both lines are kept.
		foreach (TrackLine t in trackLineScripts)
		{
			if (t.trackLineType == line.trackLineType)
			{
				Debug.Log("WARNING: Duplicate TrackLineTypes are present in the scene: " + line.trackLineType.ToString());
			}
		}
		
		// Sorting by type after each add gives Init a node order that does not depend on
		// registration order.
		trackLineScripts.Add(line);
		
		// keep track lines ordered by type
		trackLineScripts.Sort((x, y) => x.trackLineType.CompareTo(y.trackLineType));
	}
	
	public void RegisterRacer(Racer racer)
	{
		// The RacerInfo constructor configures the first run, reading raceFormat and possibly the
		// row, so the challenge should be set first.
		racers.Add(new RacerInfo(this, racer));
	}
	
	public RacerInfo GetRacerInfo(GameObject racer)
	{
		return FindRacerInfoByGameObject(racer);
	}
	
	/// <summary>
	/// Matches by GameObject. Returns null for null input or a racer that was never registered.
	/// </summary>
	private RacerInfo FindRacerInfoByGameObject(GameObject racer)
	{
		if (racer == null)
		{
			return null;
		}
		return racers.Find(x => x.racer.gameObject == racer);
	}
	
	/// <summary>
	/// Per-racer bookkeeping: lap nodes, lap times, attempt scores and timers. A lap is one finish
	/// crossing, and an attempt is the score of one completed run.
	/// </summary>
	public class RacerInfo
	{
		public enum RacingState
		{
			RollingStart,
			Racing,
		}
		
		private ChallengeManager challengeManager;
		public Racer racer;
		private float _timeLimit;
		private RacingState _racingState;
		/// <summary>
		/// Completed attempt scores in order, rounded to milliseconds; TimeLimit stores time left.
		/// </summary>
		public List<float> attemptTimes = new List<float>();
		public List<LapProgressNode> lapProgress = new List<LapProgressNode>();
		
		/// <summary>
		/// Index in attemptTimes where this run's attempt will land; GetCurrentAttempt returns null
		/// until that slot exists.
		/// </summary>
		public int currentAttempt;
		public int currentLap;
		public float currentLapStartTime;
		
		public List<float> lapTimes = new List<float>();
		/// <summary>
		/// Index in lapTimes of the fastest lap; -1 before any lap.
		/// </summary>
		public int fastestLap = -1;
		
		/// <summary>
		/// Set at each reset; read for the Endurance timer and Endurance's first lap start.
		/// </summary>
		public float eventStartTime;
		/// <summary>
		/// Laps no slower than the row's _PassTime, counted over all of lapTimes.
		/// </summary>
		public int validLaps;
		
		public float timeLimit
		{
			get{ return _timeLimit; }
			set{ _timeLimit = value; }
		}
		
		public RacingState racingState
		{
			get{ return _racingState; }
			set{ _racingState = value; }
		}
		
		public RacerInfo(ChallengeManager manager, Racer r)
		{
			challengeManager = manager;
			racer = r;
			
			// configure initial run
			ConfigureNextRun(true);
		}
		
		// configures racer for next run
		public void ConfigureNextRun(bool forceReset = false)
		{
			// forceReset true is a fresh start; false means a lap just ended and the racer
			// continues. Lap formats start fresh in RollingStart and continue without a reset.
			// Single-run formats always reset into Racing. Tutorial resets only when forced.
			bool reset = true;
			
			RacingState state = RacingState.Racing;
			switch (challengeManager.raceFormat)
			{
				case RaceFormat.UnlimitedLaps:
				case RaceFormat.XLapsUnderY:
				case RaceFormat.Endurance:
				case RaceFormat.XLaps:
					
					// if true, this is the first call to NextRun - hopefully at the beginning of the race when the racer is at the starting position.
					if (forceReset == true)
					{
						// the racer is ready at the starting position, but can't move yet
						// wait for the FinishLine trigger that will transition to Racing state
						state = RacingState.RollingStart;
					}
					else
					{
						// The Finish Line has just been reached
						// the racer should continue onwards to reach the next set of lap progress nodes
						reset = false;
					}
					break;
				
				case RaceFormat.TimeTrial:
				case RaceFormat.TimeLimit:
				case RaceFormat.ReachTheFinish:
				case RaceFormat.GhostRace:
					break;
				
				case RaceFormat.Tutorial:
					reset = forceReset;
					break;

				case RaceFormat.Cinematic:
					break;
				
				default:
					// Any new RaceFormat value must be handled here, or configuring a run throws.
					throw new System.NotImplementedException("ChallengeManager: unknown game mode?");
			}

			if (reset == true)
			{
				// For the player, the broadcast below runs ResetChallenge.
				Reset();

				// broadcast
				if (this == challengeManager.player)
				{
					if (challengeManager.Event_ChallengeManager_PlayerRestarted != null)
						challengeManager.Event_ChallengeManager_PlayerRestarted();
				}
			}
			
			// Racing starts the lap clock now. RollingStart waits until the finish crossing calls
			// this method again.
			if (state == RacingState.Racing)
			{
				UpdateCurrentLapStartTime();
				
				if (challengeManager.raceFormat == RaceFormat.TimeLimit)
				{
					// Restores the full limit from _PassTime, dropping any extensions.
					timeLimit = challengeManager.challenge._PassTime;
				}

				if (this == challengeManager.player)
				{
					// broadcast
					if (challengeManager.Event_ChallengeManager_PlayerRunStarted != null)
						challengeManager.Event_ChallengeManager_PlayerRunStarted();
					
					switch (challengeManager.raceFormat)
					{
						case RaceFormat.UnlimitedLaps:
						case RaceFormat.Endurance:
						case RaceFormat.XLaps:
						case RaceFormat.XLapsUnderY:
							if (challengeManager.Event_ChallengeManager_PlayerNewLap != null)
								challengeManager.Event_ChallengeManager_PlayerNewLap();
							break;
					}
				}
				
				// FX
				if (challengeManager.challengeState == ChallengeState.Active)
				{
					if (challengeManager.raceFormat != RaceFormat.Tutorial)
					{
						// The spawn burst plays only while Active, which is why BeginChallenge
						// sets Active first.
						racer.CreateFXPSpawnBurstSmall();
					}
				}
			}
			
			if (reset == true || challengeManager.raceFormat == RaceFormat.UnlimitedLaps)
			{
				// Points at the next slot; with 3 attempts stored, the next one is index 3.
				// UnlimitedLaps also advances after each lap, since each lap is an attempt.
				currentAttempt = attemptTimes.Count;
			}
			
			racingState = state;
		}
		
		// Configures lap times in an appropriate manner for each race type
		// if the appropriate amount of data is present, it's valid to add it to attemptTimes
		public void AddAttemptTime(float attemptTime)
		{
			// add new attempt time
			attemptTimes.Add(RoundTime(attemptTime));
		}
		
		public void AddLapTime(float timeOffset)
		{
			// timeOffset is expected between -1 and 0.
			if (timeOffset > 0f || timeOffset < -1f)
			{
				Debug.Log("WARNING: unexpected timeOffset value: " + timeOffset);
			}
			
			// calculate lap time
			float lapTime = Time.time - currentLapStartTime + (timeOffset * Time.fixedDeltaTime);
			lapTimes.Add(RoundTime(lapTime));
			
			// calculate fastest lap
			CalculateFastestLap();
			
			// count valid laps
			validLaps = 0;
			// Recounted from scratch after each lap.
			foreach(float laptime in lapTimes)
			{
				if (laptime <= challengeManager.challenge._PassTime)
				{
					validLaps++;
				}
			}
			
			Google2u.ChallengesRow challenge = challengeManager.challenge;
			
			// calculate total attempt time
			switch (challengeManager.raceFormat)
			{
				// Single-lap formats score each lap as one attempt.
				case RaceFormat.UnlimitedLaps:
				case RaceFormat.TimeTrial:
				case RaceFormat.ReachTheFinish:
				case RaceFormat.GhostRace:

					//attempt time is equal to time per lap, easy peasy              
					AddAttemptTime(lapTimes[lapTimes.Count-1]);
					break;
				
				case RaceFormat.TimeLimit:
					// The score is time remaining: a 35 s limit and a 28.5 s lap give 6.5.
					AddAttemptTime(timeLimit - lapTimes[lapTimes.Count-1]);
					break;
				
				case RaceFormat.XLapsUnderY:
					//attempt time is total amount of laps completed
					if (validLaps >= challenge._LapsRequired)
					{
						AddAttemptTime(lapTimes.Sum());
					}
					break;
					
				case RaceFormat.Endurance:
				case RaceFormat.XLaps:
					
					// Scores the sum once the lap count reaches _LapsRequired, and again on each
					// later lap.
					if (lapTimes.Count >= challenge._LapsRequired)
					{
						AddAttemptTime(lapTimes.Sum());
					}
					break;
			}
			

			if (this == challengeManager.player)
			{
				// broadcast laptimes
				if (challengeManager.Event_ChallengeManager_PlayerLapDataUpdated != null)
					challengeManager.Event_ChallengeManager_PlayerLapDataUpdated();
				
				switch (challengeManager.raceFormat)
				{
					case RaceFormat.UnlimitedLaps:
					case RaceFormat.Endurance:
					case RaceFormat.XLaps:
					case RaceFormat.XLapsUnderY:
						// Compares the fastest lap's index with currentLap, so the two must stay
						// in step.
						if (fastestLap == currentLap &&
							this == challengeManager.player &&
							challengeManager.Event_ChallengeManager_PlayerSetBestLap != null)
							challengeManager.Event_ChallengeManager_PlayerSetBestLap();
						break;
					default:
					{
						float? current = GetCurrentAttempt();
						float? best = GetBestAttempt();
						// Nullable equality is true when both values match or both are null.
						if (current == best &&
							this == challengeManager.player &&
							challengeManager.Event_ChallengeManager_PlayerSetBestAttempt != null)
							challengeManager.Event_ChallengeManager_PlayerSetBestAttempt();
						break;
					}
				}
			}
		}

		/// <summary>
		/// Ends the current lap, then configures what follows: lap formats keep going and the
		/// others reset.
		/// </summary>
		public void NextRun()
		{
			NextLap();
			ConfigureNextRun();
		}
		
		private void NextLap()
		{
			ClearProgressNodes();
			currentLap++;
			
			UpdateCurrentLapStartTime();
		}
		
		/// <summary>
		/// With &gt;=, the later lap wins ties: [30, 28, 28] gives index 2. An empty list leaves
		/// fastestLap unchanged.
		/// </summary>
		private void CalculateFastestLap()
		{
			// find fastest lap in lap list
			int index = -1;
			float fastest = float.PositiveInfinity;
			for (int i = 0; i < lapTimes.Count; ++i)
			{
				if (fastest >= lapTimes[i])
				{
					fastest = lapTimes[i];
					index = i;
				}
			}
			
			// set fastest
			if (index != -1)
			{
				fastestLap = index;
			}
		}
		
		public void NotifyRestartRun()
		{
			// A full restart of the run.
			ConfigureNextRun(true);
		}

		public void NotifyDeath()
		{
			// PlayerDied is raised only for the player; no auto restart is scheduled here.
			racer.KillRacer();
			
			// broadcast
			if (this == challengeManager.player)
			{
				if (challengeManager.Event_ChallengeManager_PlayerDied != null)
					challengeManager.Event_ChallengeManager_PlayerDied();
			}
		}
		
		private void Reset()
		{
			// Only lap formats clear their lap lists; UnlimitedLaps and single-run formats keep
			// lap history. Attempt times are kept in every format.
			ClearProgressNodes();
			
			// on lap formats, clear the laps of the abandoned attempt
			if (challengeManager.raceFormat == RaceFormat.Endurance ||
				challengeManager.raceFormat == RaceFormat.XLaps ||
				challengeManager.raceFormat == RaceFormat.XLapsUnderY)
			{
				ClearLapTimes();
			}
			
			// turn self off and on again
			racer.ResetRacer();
			
			// reset World Tour tally
			eventStartTime = Time.time;
		}
		
		public void ClearProgressNodes()
		{
			for (int i = 0; i < lapProgress.Count; ++i)
			{
				lapProgress[i].reached = false;
			}
		}
		
		private void UpdateCurrentLapStartTime()
		{
			currentLapStartTime = Time.time;
		}
		
		private void ClearLapTimes()
		{
			lapTimes.Clear();
			currentLap = 0;
			validLaps = 0;
			// Reset sets eventStartTime to the current time right after this call.
			eventStartTime = 0.0f;
		}
		
		public List<float> GetDisplayLapTimes()
		{
			// Returns null for formats with no lap list to show: TimeLimit, ReachTheFinish,
			// Tutorial and Cinematic.
			switch (challengeManager.raceFormat)
			{
				case RaceFormat.UnlimitedLaps:
				case RaceFormat.TimeTrial:
				case RaceFormat.XLapsUnderY:
				case RaceFormat.Endurance:
				case RaceFormat.XLaps:
				case RaceFormat.GhostRace:
					return lapTimes;
			}
			
			return null;
		}
		
		public List<float> GetDisplayAttemptTimes()
		{
			// Returns null for formats with no attempt list to show.
			switch (challengeManager.raceFormat)
			{
				case RaceFormat.TimeTrial:
				case RaceFormat.Endurance:
				case RaceFormat.GhostRace:
					return attemptTimes;
			}
			return null;
		}
		
		public float? GetFastestLapTime()
		{
			if (fastestLap >= 0)
			{
				return lapTimes[fastestLap];
			}
			return null;
		}
		
		public float? GetCurrentAttempt()
		{
			// Returns null until the current run has produced an attempt.
			if (attemptTimes.Count > 0 && currentAttempt < attemptTimes.Count)
			{
				return attemptTimes[currentAttempt];
			}
			return null;
		}
		
		public float? GetBestAttempt()
		{
			// Best by the format's ordering: the most time left for TimeLimit, the least elapsed
			// otherwise.
			if (attemptTimes.Count == 0) return null;
			
			switch (GetRaceFormatScoreOrder(challengeManager.raceFormat))
			{
				case ScoreOrdering.LargerIsBetter:
					return attemptTimes.Max();
				default:
					return attemptTimes.Min();
			}
		}

		private float RoundTime (float time)
		{
			// Rounds to milliseconds; for example, 32.34567 becomes 32.346.
			return Mathf.Round(time*1000.0f)/1000.0f;
		}
	}
	
	/// <summary>
	/// One step of the expected lap sequence; each racer holds its own reached flags.
	/// </summary>
	public class LapProgressNode
	{
		public bool reached = false;
		public TrackLine.TrackLineType type = TrackLine.TrackLineType.NONE;
		
		public LapProgressNode(TrackLine.TrackLineType type, bool reached)
		{
			this.type = type;
			this.reached = reached;
		}
	}
	
	// ================================================================================
	// OBJECTIVE UI
	// ================================================================================
	
	private void SubmitScore(float score)
	{
		// Submits only when a GameServicesManager exists, using the row's leaderboard id.
		if (GameServicesManager.instance)
		{
			GameServicesManager.instance.SubmitPlayerScore(challenge._Leaderboard, score);
		}
	}

	// ================================================================================
	// Callbacks
	// ================================================================================
	
	// This should be called from the Unity Inspector
	public void RacingUI_RestartCallback()
	{
		NotifyRestart();
	}
	
	// This callback is triggered in Unity Inspector
	public void RacingUI_PauseCallback()
	{
		ShowObjectiveScreen(true, ObjectiveUIController.DisplayContext.Pause);
	}

	// This callback is triggered in Unity Inspector
	public void ObjectiveUI_ResumeCallback()
	{
		ShowObjectiveScreen(false);
	}
	
	/// <summary>
	/// Null while the objective screen waits for a choice; HandleSuccessState and IntroSequence
	/// poll it.
	/// </summary>
	bool? ObjectiveUI_Result;
	
	// This callback executes logic a user-agreement on objective screen, used when opting to continue
	public void ObjectiveUI_ContinueCallback()
	{
		if (Event_ChallengeManager_UserKeepPlaying != null)
			Event_ChallengeManager_UserKeepPlaying();
		
		// False tells HandleSuccessState to return to Active.
		ObjectiveUI_Result = false;
	}
	
	// This callback executes logic a user-agreement on objective screen, used when challenges beginning
	public void ObjectiveUI_BeginCallback()
	{
		ObjectiveUI_Result = true;
	}
	
	// This callback is triggered in Unity Inspector at the bottom of the racing screen
	public void ObjectiveUI_QuitCallback()
	{
		// Depends on the context stored when the screen was shown. From pause, it raises UserQuit
		// or UserFinish by grade, then exits. On a success screen it acts like Begin. Other
		// contexts do nothing.
		switch(objUIContext)
		{
			case ObjectiveUIController.DisplayContext.Pause:
				ShowObjectiveScreen(false);
				if (successState == SuccessState.NotYetPassed)
				{
					if (Event_ChallengeManager_UserQuit != null)
						Event_ChallengeManager_UserQuit();
				}
				else
				{
					if (Event_ChallengeManager_UserFinish != null)
						Event_ChallengeManager_UserFinish();
				}
				
				ExitChallenge();
				break;
			case ObjectiveUIController.DisplayContext.ChallengeSuccess:
			case ObjectiveUIController.DisplayContext.ChallengeSuccessWithContinue:
				ObjectiveUI_Result = true;
				break;
		}
	}
	
	// ================================================================================
	// objective UI kind of on the boundary of concrete / abstract code.. ugh
	// ================================================================================
	
	private void ExitChallenge()
	{
		// Runs as a coroutine so the outro does not block the caller.
		StartCoroutine(HandleExitChallenge());
	}
	
	private IEnumerator HandleExitChallenge()
	{
		// With a passing grade, Outro and its sequence come first; otherwise the state goes
		// straight to Exiting.
		if (successState > SuccessState.NotYetPassed)
		{
			if (challengeState != ChallengeState.Outro)
			{
				challengeState = ChallengeState.Outro;
			}
			
			yield return StartCoroutine(OutroSequence());
		}
		challengeState = ChallengeState.Exiting;
	}
	
	/// <summary>
	/// Context of the screen currently shown, None when hidden. Show and hide calls made without a
	/// context still use it to decide whether to pause.
	/// </summary>
	ObjectiveUIController.DisplayContext objUIContext = ObjectiveUIController.DisplayContext.None;
	
	/// <summary>
	/// Passing None keeps the stored context. Showing resets ObjectiveUI_Result so each wait starts
	/// fresh.
	/// </summary>
	private void ShowObjectiveScreen(bool show, ObjectiveUIController.DisplayContext c = ObjectiveUIController.DisplayContext.None)
	{
		RacingUIController racingUI = CUL.UI.UINavigationController.Instance.CachedUIViews["RacingUI"].GetComponent<RacingUIController>();
		
		if (c != ObjectiveUIController.DisplayContext.None)
		{
			// new display context was supplied at call-time, cache this
			objUIContext = c;
		}
		
		// Hiding a pause screen still sees Pause here, before the context is cleared below, so
		// time eases back to 1.
		if (objUIContext == ObjectiveUIController.DisplayContext.Pause)
		{
			// pause or resume game
			SetPause(show);
		}
		
		if (show == true)
		{
			if (objUIContext == ObjectiveUIController.DisplayContext.None)
			{
				Debug.Log("Warning: objective UI should have a valid context.");
			}

			ObjectiveUI_Result = null;
			
			// show view
			racingUI.ShowObjectiveScreen(true, objUIContext);
			
			// broadcast
			if (Event_ChallengeManager_ObjectiveScreenEnabled != null)
				Event_ChallengeManager_ObjectiveScreenEnabled();
		}
		else
		{
			// hide view
			racingUI.ShowObjectiveScreen(false);
			
			// cleanup display
			objUIContext = ObjectiveUIController.DisplayContext.None;

			// broadcast
			if (Event_ChallengeManager_ObjectiveScreenDisabled != null)
				Event_ChallengeManager_ObjectiveScreenDisabled();
		}
	}
	
	private void SetPause(bool pause)
	{
		// Pausing eases to 0 in 0.35 s; resuming eases back to 1 in 0.5 s.
		if (pause)
		{
			TweenTimeScale(0.0f, 0.35f);
		}
		else
		{
			TweenTimeScale(1.0f, 0.5f);
		}
	}
	
	private void SetSlowPause(bool slow)
	{
		if (slow)
		{
			TweenTimeScale(0.0f, 0.4f);
		}
		else
		{
			TweenTimeScale(1.0f, 0.6f);
		}
	}
	
	private void SetSlowMo(bool slow)
	{
		if (slow)
		{
			TweenTimeScale(0.15f, 0.5f);
		}
		else
		{
			TweenTimeScale(1.0f, 0.5f);
		}
	}

	private void TweenTimeScale(float to, float time)
	{
		// Cancels tweens on this object so the new target replaces any running one. The tween runs
		// on unscaled time since it drives the time scale itself, and it sets the exact target
		// when done.
		LeanTween.cancel(gameObject);
		LeanTween.value(gameObject, Time.timeScale, to, time)
			.setEase(LeanTweenType.easeOutSine)
			.setIgnoreTimeScale(true)
			.setOnUpdate((float v) => {GameManager.instance.SetTimeScale(v);})
			.setOnComplete(
				() => {
					GameManager.instance.SetTimeScale(to);
			});
	}
	
	private void SaveChallengeCompletion(SuccessState state)
	{
		// calculate final score
		float score = 0.0f;
		
		// The saved score is the best attempt, or 0 when there is none. The grade is stored as its
		// star count.
		float? best = player.GetBestAttempt();
		if (best != null)
		{
			score = best.Value;
		}
		
		PlayerData.instance.SetChallengeCompletion(challengeIndex, (int)state, score, true);
	}
	
	private void ForceChallengeCompletion()
	{
		SaveChallengeCompletion(SuccessState.Passed);
	}
	
	private void UpdateScoring()
	{
		if (isLeaderboard)
		{
			float? current = player.GetCurrentAttempt();
			float? best = player.GetBestAttempt();
			// Sends a score only when the current attempt equals the best one, meaning a personal
			// best.
			if (current != null && best != null && current.Value == best.Value)
			{
				SubmitScore(current.Value);
			}
		}
	}
	
	public float? GetPlayerBestAttempt()
	{
		// Returns null before Init has found the player.
		if (player != null)
		{
			return player.GetBestAttempt();
		}
		return null;
	}
	
	// debug
	public void DEBUG_SetSuccessState(SuccessState newState)
	{
		// Uses the same grading path as a real finished lap.
		SetSuccessState(newState);
	}
}
