/*
 * Switches a wall between solid and passable, driven from outside by Trigger or TriggerBool.
 * Whenever the challenge restarts, it returns to its startActive state. Set is the single place
 * the state changes, and it updates the surface tag, line look and edge collider together. Hooking
 * the restart event waits for the level manager's load-complete event.
 */
using UnityEngine;

public class ToggleWall : MonoBehaviour 
{
    #region Variables
	public bool startActive 			= true;
	public bool invisibleWhenInactive;

	private Color col1					= Color.white;
	private Color col2					= Color.white.OverrideAlpha(0.1f);

	private bool active;
	#endregion


	#region Components
    private LineRenderer lr;
	private EdgeCollider2D edgeCollider;
	#endregion


	#region Functions
	private void OnEnable()
	{
		// Making sure level manager is available
		if (LevelManager.instance) 
		{
			LevelManager.instance.Event_LevelManager_LoadComplete 	+= OnLevelManagerLoadComplete;
		}
	}

	private void OnLevelManagerLoadComplete()
	{
		// Subscribe to events
		LevelManager.instance.Event_LevelManager_LoadComplete 	-= OnLevelManagerLoadComplete;
		// The handler removes itself before subscribing, so it runs once for each OnEnable
		// subscription.
		ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted 	+= Reset;
	}

	private void Awake()
	{
		// Get Components
		lr 										= GetComponent<LineRenderer>();
		edgeCollider 							= GetComponent<EdgeCollider2D>();

		// Set original start state
		active 									= true;
		Set(false);

		// Set to current start state
		Reset();
	}

	private void OnDestroy()
	{
		// Unsubscribe from events
		if (ChallengeManager.instance) 
		{
			ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted 	-= Reset;
		}
	}


	private void Reset()
	{
		Set(startActive);
	}


	private void Set(bool solid)
	{
		// Ignore if already set to state
		if (solid == active) return;

		active 									= solid;

		// Set surface type
		tag 									= active ? "SurfaceStandard" : "SurfaceNoThrust";

		// Set visibility
		if (active) 
		{
			lr.enabled 							= true;
			lr.SetColors(col1, col1);
		}
		else 
		{
			if (invisibleWhenInactive) 
			{
				lr.enabled 						= false;
			}
			else 
			{
				lr.enabled 						= true;
				lr.SetColors(col2, col2);
			}
		}
		// The collider follows the state whatever the visibility, so an inactive wall that is
		// still drawn lets things pass.
		edgeCollider.enabled 					= active;
	}
	#endregion


	#region External
	public void Trigger()
	{
		Set(!active);
	}

	public void TriggerBool(bool trigger)
	{
		Set(trigger);
	}
	#endregion
}
