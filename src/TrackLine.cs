/*
 * Represents one line on the track. Numbered and finish lines register with the challenge manager
 * once the level has loaded. A time-extension line instead plays a one-shot pickup effect and
 * disables itself when OnTimeExtension is called. Only finish and time-extension lines draw a
 * LineRenderer between startPos and endPos. Visible lines flicker their alpha, and the
 * time-extension line also cycles its material through a gradient. A player restart clears the
 * disabled flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrackLine : MonoBehaviour 
{
	public enum TrackLineType {FinishLine, First, Second, Third, Fourth, Fifth, Sixth, Seventh, Eigth, TimeExtension, NONE}
	public TrackLineType trackLineType;

	///	Time Extension
	[Header ("Time Extension Stuff")]
	public Gradient timeExtensionAnim;

	#region Components
	private Material mat;
	public GameObject FXTimeExtensionIndicatorRef;
	#endregion

	private LineRenderer lineRenderer;

	/// 	Hide positions in Inspector
	[HideInInspector] public Vector3 startPos;
	[HideInInspector] public Vector3 endPos;

	#region Disable
	private bool _disabled;
	/// <summary>
	/// The setter only calls ConfigureDisable when the value actually changes, and TimeExtensionFX
	/// reads this flag at its end to decide the final visibility.
	/// </summary>
	private bool disabled 
	{
		get 
		{
			return _disabled;
		}
		set 
		{
			if (_disabled != value) 
			{
				_disabled 				= value;
				ConfigureDisable(_disabled);
			}
		}
	}

	void ConfigureDisable(bool disable)
	{
		// Collider and renderer switch together, so a disabled line neither collides nor draws.
		GetComponent<EdgeCollider2D>().enabled 		= !disable;
		lineRenderer.enabled 						= !disable;
	}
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


	private void Awake()
	{
		// Get and set Line Renderer
		ConfigureLineRenderer();

		// Get Material
		if (ThemeManager.instance) 
		{
			// The time-extension line takes its own material instance because Update rewrites its
			// colour every frame; other lines keep the shared material. Without a ThemeManager,
			// mat stays null, and the time-extension line then neither cycles nor flickers in
			// Update.
			if (trackLineType == TrackLineType.TimeExtension) 
			{
				mat 								= lineRenderer.material;
			}
			else 
			{
				mat 								= lineRenderer.sharedMaterial;
			}
		}
	}


	private void OnDisable()
	{
		UnsubscribeEvents();
	}
	

	void OnLevelManagerLoadComplete()
	{
		// Subscribe to events
		LevelManager.instance.Event_LevelManager_LoadComplete 	-= OnLevelManagerLoadComplete;

		// ChallengeManager
		if (ChallengeManager.instance) 
		{
			ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted 	+= OnPlayerRestarted;
		}

		// Time-extension lines are kept out of the challenge manager's registry, but they still
		// receive restart callbacks so they can be re-enabled.
		if (trackLineType != TrackLineType.TimeExtension) 
		{
			RegisterWithChallengeManager();
		}
	}

	
	private void UnsubscribeEvents()
	{
		if (LevelManager.instance) LevelManager.instance.Event_LevelManager_LoadComplete -= OnLevelManagerLoadComplete;
		// ChallengeManager
		if (ChallengeManager.instance) 
		{
			ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted 	-= OnPlayerRestarted;
		}
	}


	void OnPlayerRestarted()
	{
		Reset();
	}

	void Reset()
	{
		disabled 					= false;
	}


	void Update () 
	{
		if (lineRenderer && lineRenderer.enabled) 
		{
			if (trackLineType == TrackLineType.TimeExtension) 
			{
				if (cycleColours && mat) 
				{
					// Time.unscaledTime × 6 mod 1 sweeps the gradient six times a second
					// regardless of time scale; for example, at t = 1.05 s it evaluates at 0.3.
					mat.color 	= timeExtensionAnim.Evaluate((Time.unscaledTime * 6) % 1);


					Flicker();
				}
			}
			else 
			{
				// Flicker
				Flicker();
			}
		}
	}


	void Flicker()
	{
		Color c 				= Color.white;

		float alpha 			= 1f;

		// Only every fourth frame is dimmed; other frames draw full white. The dimmed alpha is a
		// random 0.3–0.4 plus a sine term from 0 to 0.35, so it ranges from 0.3 to 0.75.
		if (Time.frameCount % 4 == 0) 
		{
			alpha 				= UnityEngine.Random.Range(0.3f, 0.4f);
			alpha 					+= ((Mathf.Sin(Time.unscaledTime * 3f) / 2f) + 0.5f) * 0.35f;

			c 					= c.OverrideAlpha(alpha);
		}

		lineRenderer.SetColors(c, c);
	}

	public void OnTimeExtension()
	{
		if (trackLineType != TrackLineType.TimeExtension) return;

		// Setting disabled first turns off the collider and renderer so the line can't be
		// collected again; the coroutine then shows the renderer just for the effect.
		disabled 			= true;

		StartCoroutine(TimeExtensionFX());
	}

	#region Time Extension FX
	bool cycleColours 		= true;
	IEnumerator TimeExtensionFX()
	{
		// Ensure visible
		lineRenderer.enabled 		= true;

		// Pause colour cycle and set to solid white
		cycleColours 				= false;
		if (mat) mat.color 			= Color.white;
		lineRenderer.SetColors(Color.white, Color.white);

		// FX
		SpawnCollectionIndicator();

		// Change width
		int widthTweenId 			= 	LeanTween.value(gameObject, 1.95f, 0f, 0.2f)
											.setEase(LeanTweenType.easeOutQuint)
											.setOnUpdate( (float v)=>
										{
											// The width collapses from 1.95 to 0 over 0.2 s with a
											// quintic ease-out, so most of the shrink happens
											// early.
											lineRenderer.SetWidth(v, v);
										}).id;

		// ParticleSystem
		ParticleSystem ps 			= GetComponent<ParticleSystem>();
		EdgeCollider2D col 			= GetComponent<EdgeCollider2D>();

		// One particle is emitted per whole unit of distance between the collider's first two
		// points, truncated, so a 7.8-unit line emits 7. The collider must have at least two
		// points.
		int particleCount 			= (int)Vector2.Distance(col.points[0], col.points[1]);
		ParticleSystem.EmitParams emitParams 	= new ParticleSystem.EmitParams();

		for (int i = 0; i < particleCount; i++) 
		{
			emitParams.position 	= Vector2.Lerp(col.points[0], col.points[1], UnityEngine.Random.value);
			// Each particle gets a random direction inside a unit square, scaled by the system's
			// start speed.
			emitParams.velocity 	= new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)) * ps.startSpeed;

			ps.Emit(emitParams, 1);
		}

		// Wait for Width tween to finish
		yield return StartCoroutine(Extensions.WaitForLeanTween(widthTweenId));

		// Restore width
		lineRenderer.SetWidth(0.4f, 0.4f);

		// Ensure visibility is back to normal
		cycleColours 				= true;
		// OnTimeExtension set disabled, so the renderer normally ends hidden. A restart during the
		// effect clears disabled and leaves the renderer shown.
		lineRenderer.enabled 		= !disabled;
	}

	void SpawnCollectionIndicator()
	{
		GameObject fx 				= Instantiate(FXTimeExtensionIndicatorRef, transform.position, Quaternion.identity);
		// The indicator spawns at this line's position but is parented to the line's parent, so it
		// doesn't move with this line.
		fx.transform.parent 		= transform.parent;
	}
	#endregion


	void RegisterWithChallengeManager()
	{
		if (ChallengeManager.instance) 
		{
			ChallengeManager.instance.RegisterTrackLine(this);
		}
		else 
		{
			Debug.Log("WARNING: There's no ChallengeManager!");
		}
	}

	public void ConfigureLineRenderer()
	{
		lineRenderer 						= this.GetComponent<LineRenderer>();

		// A line without a LineRenderer gets no setup here, and Update then skips it.
		if (!lineRenderer) return;

		// Only render finish line and time extension line
		if (trackLineType == TrackLineType.FinishLine || trackLineType == TrackLineType.TimeExtension) 
		{
			// Enable LineRenderer
			lineRenderer.enabled 			= true;

			// Initialise
			lineRenderer.SetVertexCount(2);

			// Set Vertex positions using Start and End from TrackLineManager
			lineRenderer.SetPosition(0, startPos);
			lineRenderer.SetPosition(1, endPos);
		}
		else 
		{
			// Numbered lines draw nothing, so Update's flicker never runs for them.
			lineRenderer.enabled 				= false;
		}
	}


	private void OnDrawGizmos()
	{
		// This only draws in the editor outside play mode. With the matrix set to local-to-world,
		// the cube marks the object's unit volume and startPos and endPos are drawn as local
		// coordinates.
		if (Application.isPlaying) return;

		Gizmos.matrix 				= transform.localToWorldMatrix;
		Gizmos.color 				= new Color(1f, 1f, 0.5f, 0.1f);
		Gizmos.DrawCube(Vector3.zero, Vector3.one);

		if (trackLineType == TrackLineType.FinishLine) 
		{
			Gizmos.color 			= Color.yellow;
		}
		else 
		{
			Gizmos.color 			= new Color(1f, 1f, 0.5f, 0.5f);
		}
		Gizmos.DrawLine(startPos, endPos);
	}
	#endregion
}
