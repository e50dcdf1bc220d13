using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Racer : MonoBehaviour
{
	public AnimationCurve wallThrustPowerCurve;
	public AnimationCurve wallRepelPowerCurve;
	public AnimationCurve wallRepelFacingFalloff;
	public AnimationCurve dragCurve;
	
	// common
	private static int trackLineLayerMask;
	private Rigidbody2D rbody;
	private RigidbodyInterpolation2D rbodyInterpolation;
	
	// visual
	[HideInInspector] public float thrustVisual;
	[HideInInspector] public float wallThrustOnlyVisual;
	
	private const float thrustVisualMultiplier = 1.5f;
	
	//logic
	private List<ThrustVector> thrustVectors = new List<ThrustVector>();
	private float thrustTotal;
	
	private const float turnLimit = 0.2f;
	private const float turnStrengthAutoMultiplier = 0.3f;
	
	private const float cutoutTime = 0.35f;
	private float cutoutTimer = 0f;

	private const float shockTime = 1f;
	private float shockTimer = 0f;

	[HideInInspector] public bool isReady { get { return !isCutout && !isShocked && !inNoThrustZone && isAlive; } }
	[HideInInspector] public bool isAccelerating { get { return isReady && controls.Accelerate; } }
	
	private bool isCutout { get { return cutoutTimer > 0f; } }
	private bool isShocked { get { return shockTimer > 0f; } }

	// power up
	private Ghost ghost; // this is null if racer is NOT a ghost
	private bool ghostDisabled_;

	// restart
	private Vector2 originalPosition;
	private Quaternion originalRotation;
	private Vector2? positionLastFrame;
	
	// effects
	private GameObject thruster;
	private RacerThruster racerThruster;
	private ParticleSystem ps;
	private Vector2? preferredShedPos;
	
	// death
	private bool _isAlive = true;
	private const float noThrustZoneTime = 3; // countdown till death when in no-thrust zone
	private float noThrustZoneTimer = 0;
	public GameObject UIEvaporateOverlayRef;
	private UIEvaporateOverlay evaporateOverlay;
	public GameObject FXPushZoneParticlesRef;
	private FXPushZoneParticles fxPushZoneParticles;
	
	// FX
	public GameObject FXWallHitPrefabRef;

	// stats
	private bool ignoreAchievements = false;
	private const float wallThrustTimerSubmitThreshold = 1.0f;
	private const float wallThrustTimerForceThreshold = 0.3f;
	private float _wallThrustTimer = 0f;
	
	// Publics
	public float force = 24;
	public float forceWallThrust = 12;
	public float forceWallRepel = 12;
	public float turnStrength = 0.8f;
	public float boostForceMulti = 2;
	public float boostTorqueMulti = 1.4f;
	public Color engineColor = Color.cyan;
	public Color accentColor = Color.yellow;

	private Color failFXColor = new Color(1f, 0f, 0f, 1f);
	[HideInInspector] public Color FXColor = Color.cyan;

	public ControlState controls = new ControlState();
	private List<Key> keyList = new List<Key>();
	private List<BoostZone> currentBoostZones = new List<BoostZone>();
	private List<NoThrustZone> currentNoThrustZones = new List<NoThrustZone>();
	private List<PushZone> currentPushZones = new List<PushZone>();
	
	[HideInInspector] public bool neverTurnedLeft = true;
	[HideInInspector] public bool noCollisions = true;
	
	/// <summary>
	/// The setter acts only on real changes, so repeated kills or resets never rerun the death
	/// effects.
	/// </summary>
	public bool isAlive { get { return _isAlive; } private set { if (_isAlive != value) { _isAlive = value; ConfigureAlive(_isAlive); } } }
	
	private void ConfigureAlive(bool alive)
	{
		transform.Find("RacerBody").gameObject.SetActive(alive);
		
		GetComponent<CircleCollider2D>().enabled = alive;
		rbody.gravityScale = alive ? 1f : 0.25f;
		
		// On death all zones are force cleared so their exit events fire and the racer does not
		// stay boosted, pushed or counting down.
		if (!alive) {
			racerThruster.ShedTrails();
			CreateFXDeath();
			ExitNoThrustZone(null, true);
			ExitBoostZone(null, true);
			ExitPushZone(null, true);
		}
	}

	private bool ghostMode { get { return ghost != null; } }
	private bool ghostDisabled { get { return ghostDisabled_; } }
	
	public void SetGhostDisabled(bool disabled)
	{
		ghostDisabled_ = disabled;
		foreach (Transform t in transform) {t.gameObject.SetActive(!disabled);} // enabled children
	}

	public bool inBoostZone { get { return (currentBoostZones.Count > 0); } }
	private bool inNoThrustZone { get { return (currentNoThrustZones.Count > 0); } }
	public bool inPushZone { get { return (currentPushZones.Count > 0); } }

	private float wallThrustTimer
	{
		get { return _wallThrustTimer; }
		set {
			_wallThrustTimer = value;
			// Time accumulates until it passes the 1 second threshold, then the whole amount is
			// submitted in one call and the counter restarts at zero; only the player's own racer
			// submits.
			if (_wallThrustTimer > wallThrustTimerSubmitThreshold) {
				if (gameObject == GameManager.instance.player) {
					PlayerData.instance.IncrementThrustTimeStat(_wallThrustTimer);
				}
				_wallThrustTimer = 0f;
			}
		}
	}
	
	public System.Action Event_Racer_Death;
	public System.Action Event_Racer_Reset;
	public System.Action Event_Racer_Collision;
	public System.Action Event_Racer_IntoNoThrustZone;
	public System.Action Event_Racer_ExitNoThrustZone;
	public System.Action Event_Racer_IntoBoostZone;
	public System.Action Event_Racer_ExitBoostZone;
	public System.Action Event_Racer_IntoPushZone;
	public System.Action Event_Racer_ExitPushZone;
	
	private void OnEnable()
	{
		LevelManager.instance.Event_LevelManager_LoadComplete += OnLevelManagerLoadComplete;
		if (ChallengeManager.instance) {
			ChallengeManager.instance.Event_ChallengeManager_ChallengeActive += OnChallengeActive;
			if (!ghostMode) {
				ChallengeManager.instance.Event_ChallengeManager_ChallengePassed += CreateFXPFinishBurst;
			}
		}
		ThemeManager.Event_ThemeManager_ThemeChanged += OnThemeChange;
	}

	void Awake()
	{
		rbody = GetComponent<Rigidbody2D>();
		rbodyInterpolation = rbody.interpolation;
		InitThrustVectors();
		SetFXColor(engineColor);
		
		// Kinematic until the challenge goes active, so the racer cannot move before the start.
		rbody.isKinematic = true;

		ghost = GetComponent<Ghost>(); // ghost != null, if ghost

		if (!ghostMode && GetComponent<DummyInput>() == null) {
			SpawnEvaporateOverlay();
			SpawnFXPushZoneParticles();
		}

		// A static mask shared by every racer; each Awake rewrites it with the same value.
		trackLineLayerMask = 1 << LayerMask.NameToLayer("TrackLines"); // see https://docs.unity3d.com/ScriptReference/LayerMask.NameToLayer.html
		
		thruster = transform.Find("Thruster").gameObject;
		racerThruster = thruster.GetComponent<RacerThruster>();
		ps = racerThruster.GetComponent<ParticleSystem>();
		
		GetThemeColours();
		
		// disable stats and achievments for level editor testing level!
		if (ChallengeManager.instance && ChallengeManager.instance.challengeIndex == 99) {
			ignoreAchievements = true;
		}
	}
	
	private void OnDisable()
	{
		UnsubscribeEvents();
	}

	private void OnLevelManagerLoadComplete()
	{
		LevelManager.instance.Event_LevelManager_LoadComplete -= OnLevelManagerLoadComplete;
		RegisterWithChallengeManager();
	}
	
	private void UnsubscribeEvents()
	{
		if (LevelManager.instance) LevelManager.instance.Event_LevelManager_LoadComplete -= OnLevelManagerLoadComplete;
		if (ChallengeManager.instance) {
			ChallengeManager.instance.Event_ChallengeManager_ChallengeActive -= OnChallengeActive;
			if (!ghostMode) {
				ChallengeManager.instance.Event_ChallengeManager_ChallengePassed -= CreateFXPFinishBurst;
			}
		}
		ThemeManager.Event_ThemeManager_ThemeChanged -= OnThemeChange;
	}
	
	private void OnChallengeActive()
	{
		rbody.isKinematic = false;
	}

	private void OnThemeChange()
	{
		GetThemeColours();
	}
	
	private void GetThemeColours()
	{
		if (ghostMode) return; // ignore theme updates in game over screen, etc to keep ghost colours
		ThemeDefinition theme = ThemeManager.instance.GetCurrentTheme();
		if (theme == null) return;
		
		engineColor = theme.racerEngineCol;
		accentColor = theme.racerAccentCol;
		SetFXColor(engineColor);
	}

	private void InitThrustVectors()
	{
		AddNewThrustVector(0f, 12.35f, 0.7f); //centre
		AddNewThrustVector(15f, 10.45f, 0.7f); //L inner
		AddNewThrustVector(-15f, 10.45f, 0.7f); //R inner
		AddNewThrustVector(35.5f, 8.55f, 0.35f); //L mid
		AddNewThrustVector(-35.5f, 8.55f, 0.35f); //R mid
		AddNewThrustVector(55.5f, 7.6f, 0.2f); //L outer
		AddNewThrustVector(-55.5f, 7.6f, 0.2f); //R outer
	}
	
	private void AddNewThrustVector(float angle, float length, float strength)
	{
		float radius = GetComponent<CircleCollider2D>().radius; // radius of racer collider
		// The direction starts from down and is rotated by the angle, so every vector points out
		// the back, fanned symmetrically left and right.
		Vector2 facing = Quaternion.Euler(0, 0, angle) * Vector3.down; // facing of thrust vector
		// The origin sits on the collider edge along the thrust direction, so rays start outside
		// the racer.
		Vector3 origin = facing * radius; // world offset
		Vector3 or = Vector3.zero + origin; // always centered, though
		thrustVectors.Add(new ThrustVector(transform, or, facing, length, strength)); // convert to ThrustVector
		thrustTotal += strength; // update total
	}
	
	private void RegisterWithChallengeManager()
	{
		if (ghostMode) { // don't register
			return;
		}
		ChallengeManager chalManRef = ChallengeManager.instance;
		if (chalManRef) {
			chalManRef.RegisterRacer(this);
		} else {
			Debug.Log("WARNING: There's no ChallengeManager!");
		}
	}
	
	public void SetStartPosition(Vector3 pos, Quaternion rot)
	{
		originalPosition = pos;
		originalRotation = rot;
		positionLastFrame = originalPosition;
	}

	private void FixedUpdate()
	{
		thrustVisual = 0f;
		wallThrustOnlyVisual = 0f;
		
		// when challenge is active
		if (isAlive && ChallengeManager.instance && ChallengeManager.instance.challengeState == ChallengeManager.ChallengeState.Active && !ghostDisabled) {
			if (!ghostMode) {
				TrackLineCollisionCheck();
			}
			cutoutTimer -= Time.fixedDeltaTime;
			shockTimer -= Time.fixedDeltaTime;
			if (!ghostMode) {
				// The no-thrust countdown only runs for non-ghost racers; reaching zero requests
				// death through the ChallengeManager rather than killing directly.
				if (inNoThrustZone) {
					noThrustZoneTimer -= Time.fixedDeltaTime;
					if (noThrustZoneTimer <= 0) {
						NotifyDeath();
					}
				}
				if (evaporateOverlay) {
					evaporateOverlay.Set(Mathf.Clamp01(noThrustZoneTimer / noThrustZoneTime));
				}
			}
			UpdatePhysics();
			// Recorded after physics so the next track line check traces exactly one physics step.
			positionLastFrame = rbody.position;
		}
	}
	
	private void UpdatePhysics()
	{
		float speed;
		
		speed = rbody.velocity.magnitude;
		
		Debug.DrawLine(transform.position, transform.position + (Vector3)rbody.velocity * 0.5f, new Color(0, 1f, 1f, 0.3f));
		
		// wall thrust if thrusting
		if (isAccelerating) {
			float thrustTotalWallThrust = 0f;
			
			// calculate turnDir
			Vector2 normalL = new Vector2(-rbody.velocity.y, rbody.velocity.x).normalized;
			Vector2 wantsTurnDir = Vector2.zero;
			
			// loop through thrustVectors and combine
			float? shortestHit = null; // holder for extension calc
			Vector2? shortestNormal = null;
			Vector2 repelVector = Vector2.zero;
			int hitCount = 0;
			foreach (ThrustVector tv in thrustVectors) {
				
				tv.Update();

				Debug.DrawLine(tv.pos, tv.pos + tv.vector, Color.magenta);
				
				if (tv.hit) {
					// force = v * power at hit point - percentage along hit vector vs power
					Vector2 tvThrustVector = -tv.vector.normalized * wallThrustPowerCurve.Evaluate(1f - tv.hitDist) * tv.strength;
					
					wantsTurnDir += tvThrustVector;
					
					thrustTotalWallThrust += wallThrustPowerCurve.Evaluate(1f - tv.hitDist) * tv.strength;
					
					// apply force and update total
					Debug.DrawLine(tv.pos, tv.pos + tv.vector * tv.hitDist, Color.yellow);
					
					// create wall FX
					if (ps && thruster.activeInHierarchy) {
						// Adding the hit counter spreads emission across vectors so neighbouring
						// hits alternate frames; ghosts emit half as often.
						if ((Time.frameCount + hitCount) % (ghostMode ? 4 : 2) == 0) { // update every other frame
							Vector2 spawnPos = tv.lastHit.point + tv.hitNormal * 0.12f;
							float particleSizeMulti = wallThrustPowerCurve.Evaluate(1f - tv.hitDist) * tv.strength;
							// Maps the 0..1 power onto cutoutTime..1, so with cutoutTime at 0.35
							// the weakest hit still gives particles 35% of full size and lifetime.
							particleSizeMulti = Mathf.Lerp(cutoutTime, 1f, particleSizeMulti); // not as small as 0
							
							Vector2 tvNormal = new Vector2(tv.hitNormal.y, -tv.hitNormal.x);
							float tvTangentDot = Vector2.Dot(tv.vector, tvNormal);
							Vector2 fxVelocity = tvNormal * tvTangentDot * (Random.value * 2f) + (tv.hitNormal * Random.value);
							spawnPos += tvNormal * Random.Range(-1f, 1f);
							
							if (tv.lastHit.rigidbody) {
								fxVelocity += tv.lastHit.rigidbody.GetPointVelocity(tv.lastHit.point);
							}
						
							ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams
							{
								position = spawnPos,
								velocity = fxVelocity,
								startSize = ps.main.startSize.constant * particleSizeMulti,
								startLifetime = ps.main.startLifetime.constant * particleSizeMulti,
								rotation = Random.Range(0f, 359f)
							};
							ps.Emit(emitParams, 1);
						}
					}
					
					if (tv.lastHit.rigidbody) {
						tv.lastHit.rigidbody.AddForceAtPosition(-tvThrustVector, tv.pos + tv.vector * tv.hitDist);
					}
					
					// repel from wall
					float dot = Vector2.Dot(-tv.vector.normalized, rbody.velocity.normalized);
					// Dot of thrust direction against velocity; below 0.3 the velocity is not
					// running with the thrust, so this hit is a candidate for the nearest-wall
					// repel.
					if (dot < 0.3f) { // we consider if hitting the wall nearly head-on
						float dist = tv.hitDist * tv.length; // this is local and only used to find the shortest distance, so no need to include world scale and lossyscale
						// Keeps the hit with the smallest local distance; the normal of that one
						// hit alone drives the repel.
						if (!shortestHit.HasValue || (shortestHit.HasValue && dist < shortestHit.Value)) {
							shortestHit = dist;
							shortestNormal = tv.hitNormal;
						}
					}
					hitCount++;
				}
			}
			
			// repel from walls if necessary
			if (shortestNormal.HasValue) {
				float velDot = Vector2.Dot(rbody.velocity.normalized, shortestNormal.Value);
				// Repel only applies when velocity is not already moving away from the wall; a
				// velDot of 0.01 or more zeroes the whole repel vector.
				float cutRepel = (velDot < 0.01f ? 1f : 0f);
				float facingDot = Vector2.Dot(transform.up, shortestNormal.Value);
				float facingVal = wallRepelFacingFalloff.Evaluate(facingDot);
				// Repel strength rises as the nearest wall hit gets closer (distance over 10 fed
				// to the curve inverted), scales with speed and with how directly velocity runs
				// along the wall normal (plus 0.08 so a grazing pass still repels), and is scaled
				// by how the nose faces the wall. Example: speed 10, velDot -0.5 gives a speed
				// term of 10 * 0.58 = 5.8.
				repelVector = shortestNormal.Value * wallRepelPowerCurve.Evaluate(1f - shortestHit.Value / 10f) * (speed * (Mathf.Abs(velDot) + 0.08f)) * cutRepel * facingVal;
			}
			
			// set this so we know when we're no longer thrusting (this happens frame after)
			thrustVisual = thrustTotalWallThrust / thrustTotal;
			wallThrustOnlyVisual = Mathf.Clamp01(thrustVisual * thrustVisualMultiplier); // seperate as white engine value
			// Being in a boost zone adds 1.25, which alone saturates the clamped value at 1.
			thrustVisual = Mathf.Clamp01(wallThrustOnlyVisual + (inBoostZone ? 1.25f : 0f));

			// Ghosts still compute visuals for their engine effect, but apply no forces, stats or
			// steering.
			if (ghostMode) {
				return;
			}

			// update wall thrust used for stats
			if (!ignoreAchievements) {
				// Only counts time when the wall push is strong enough; sqrMagnitude above 0.3
				// means a magnitude above about 0.55.
				if (wantsTurnDir.sqrMagnitude > wallThrustTimerForceThreshold) {
					wallThrustTimer += Time.fixedDeltaTime;
				}
			}
			
			// apply forces
			rbody.AddForce(wantsTurnDir * forceWallThrust);
			Debug.DrawLine(transform.position, transform.position + (Vector3)wantsTurnDir * 30f, Color.yellow);

			if (repelVector.sqrMagnitude > 0) {
				rbody.AddForce(repelVector * forceWallRepel);
			}
		
			// turn physics
			Vector2 turnMixVector = wantsTurnDir;
			// Only 15% of the repel vector feeds into turning, so the wall repel mostly pushes
			// rather than spins.
			turnMixVector += repelVector * 0.15f;


			// Projects the combined push onto the left normal of velocity, giving +1 for a push
			// toward the left and -1 toward the right.
			float turnAmountDot = Vector2.Dot(turnMixVector.normalized, normalL); // 1f left, -1f right
			// The turn share is capped at turnLimit, then scaled by the push magnitude, so a
			// strong push still turns harder while the sideways fraction stays bounded.
			float signedTurn = Mathf.Clamp(Mathf.Abs(turnAmountDot), 0f, turnLimit) * Mathf.Sign(turnAmountDot) * turnMixVector.magnitude;
			float turnAmount = signedTurn * turnStrength * turnStrengthAutoMultiplier;
			rbody.AddTorque(turnAmount);
		}

		// thrust if thrusting
		if (isAccelerating) {
			rbody.AddForce(transform.up * force * (!inBoostZone ? 1f : boostForceMulti), ForceMode2D.Force);
		}
		
		// steer, if enabled, if alive
		if (!isShocked && !inNoThrustZone && controls.Left ^ controls.Right) {
			rbody.AddTorque(turnStrength * (controls.Left ? 1f : -1f) * (!inBoostZone ? 1f : boostTorqueMulti));
			
			// update noLeft flag
			if (!ignoreAchievements && controls.Left) {
				neverTurnedLeft = false;
			}
		}
		
		// drag depends on speed
		rbody.drag = dragCurve.Evaluate(speed);
	}

	private void Update()
	{
		UpdateFXColor();
	}
	
	private void TrackLineCollisionCheck()
	{
		if (!positionLastFrame.HasValue) return;
		
		// Vector points from the current position back to last frame's, so the ray traces the path
		// just travelled, searching backwards for any track line crossed.
		Vector2 vec = positionLastFrame.Value - rbody.position;
		
		// see https://docs.unity3d.com/ScriptReference/Physics2D.Raycast.html
		{
			float traceMag = vec.magnitude * 1.1f; // ensure we reach the correct start pos if moving very quickly
			RaycastHit2D rayHit = Physics2D.Raycast(rbody.position, vec, traceMag, trackLineLayerMask);
			if (rayHit.collider) {
				TrackLine tl = rayHit.collider.GetComponent<TrackLine>();
				if (tl.trackLineType != TrackLine.TrackLineType.TimeExtension) {
					preferredShedPos = rayHit.point;
					// The fraction is scaled by 1.1 to match the lengthened ray, clamped to 0..1,
					// then negated so the reported value runs from 0 at the current position to -1
					// at last frame's position.
					ChallengeManager.instance.NotifyRacerProgression(gameObject, tl, Mathf.Clamp01(rayHit.fraction * 1.1f) * -1f);
				} else {
					ChallengeManager.instance.NotifyTimeExtension(gameObject, tl);
				}
			}
		}
	}
	
	void OnCollisionEnter2D(Collision2D other)
	{
		if (other.collider.usedByEffector) {
			// On one-way effector colliders, contacts whose normal lies more than 90 degrees from
			// velocity come from the pass-through side and are ignored.
			float incidenceAngle = Vector2.Angle(rbody.velocity, other.contacts[0].normal); // angle of incidence
			if (incidenceAngle > 90f) {
				return; // this refers to signal wall, who's collision is from opposite side
			}
		}

		switch (other.collider.tag)
		{
			case "SurfaceStandard":
			case "SurfaceNoThrust":
				// Leaving an active cutout untouched means repeated hits do not extend it beyond
				// cutoutTime.
				if (!isCutout) { // only trigger cutout FX if we aren't already cutout
					cutoutTimer = cutoutTime;
				}

				Vector2 hitNormal = Vector2.zero;
				foreach (ContactPoint2D c in other.contacts) {
					hitNormal += c.normal;
				}
				hitNormal.Normalize();
				// Averages every contact normal into one bounce direction; a single contact gives
				// its own normal.
				rbody.AddForce(hitNormal * 7f, ForceMode2D.Impulse);
				
				// create FX
				if (FXWallHitPrefabRef != null) {
					GameObject wallHitFX = Instantiate(FXWallHitPrefabRef, transform.position, Quaternion.LookRotation(Vector3.forward, other.contacts[0].normal));
					wallHitFX.transform.parent = transform;
				}
				
				// for achievements
				if (!ignoreAchievements) {
					noCollisions = false;
				}

				if (Event_Racer_Collision != null) Event_Racer_Collision();
				break;
			case "SurfaceKill":
				NotifyDeath();
				break;
			case "SurfaceBouncy": // this = bounce pad
				break;
			default:
				Debug.Log("Unhandled player collision: " + other.gameObject);
				break;
		}
	}
	
	// power up
	private void OnTriggerEnter2D(Collider2D other)
	{
		switch (other.tag)
		{
			// key
			case "Key":
				Key key = other.GetComponent<Key>();
				if (key && key.state == Key.State.Default) {
					keyList.Add(key);
					RefreshKeys();
				}
				break;
			
			// lock
			case "Lock":
				// The lock trigger sits two levels below the object holding the Lock component, so
				// this depends on that hierarchy.
				Lock homeLock = other.transform.parent.parent.GetComponent<Lock>();
				if (homeLock && keyList.Count > 0) {
					// Keys are spent first in, first out, and the remaining chain is relinked so
					// the new first key follows the racer.
					keyList[0].SetUsed();
					keyList.RemoveAt(0); // remove first
					RefreshKeys();
					homeLock.Unlock();
				}
				break;

				
				
			// boost zone
			case "ZoneBoost":
				IntoBoostZone(other);
				break;
				
			case "ZoneNoThrust":
				IntoNoThrustZone(other);
				break;
			
			case "ZonePush":
				IntoPushZone(other);
				break;

				
			// shocker
			case "ZoneShocker":
				if (!isShocked) {
					// shock me!
					shockTimer = shockTime;
					// create FX
					GameObject electricFX = Instantiate(GameManager.instance.FXShockedPrefabRef, transform.position, Quaternion.identity);
					electricFX.transform.parent = transform;
				}
				break;
			
			// kill volume
			case "SurfaceKill":
				NotifyDeath();
				break;
		}
	}
	
	private void OnTriggerExit2D(Collider2D other)
	{
		switch (other.tag)
		{
			case "ZoneBoost":
				ExitBoostZone(other);
				break;
			
			case "ZoneNoThrust":
				ExitNoThrustZone(other);
				break;
			
			case "ZonePush":
				ExitPushZone(other);
				break;
		}
	}

	private void SetFXColor(Color col)
	{
		FXColor = col;
	}
	
	private void UpdateFXColor()
	{
	}

	private void RefreshKeys()
	{
		// Keys form a chain: the first follows the racer and each later key follows the one before
		// it.
		for (int i = 0; i < keyList.Count; i++) {
			if (i == 0) {
				keyList[i].SetCollected(this.transform);
			} else {
				keyList[i].SetCollected(keyList[i - 1].transform);
			}
		}
	}
	
	// boost zone
	private void IntoBoostZone(Collider2D c)
	{
		if (c == null) return;
		
		// The enter event fires only on the transition from no zones to one; the zone is added
		// after this check.
		if (!inBoostZone) {
			if (Event_Racer_IntoBoostZone != null) Event_Racer_IntoBoostZone();
		}
		
		// Zones are tracked by the component on the trigger's parent, so several colliders of one
		// zone count once and overlapping zones keep the state until the last is left.
		BoostZone zone = c.transform.parent.GetComponent<BoostZone>();
		if (!currentBoostZones.Contains(zone)) {
			currentBoostZones.Add(zone);
		}
	}
	
	private void ExitBoostZone(Collider2D c, bool force = false)
	{
		if (force) { // force clear
			currentBoostZones.Clear();
		} else {
			if (c) {
				BoostZone zone = c.transform.parent.GetComponent<BoostZone>();
				currentBoostZones.Remove(zone);
			}
		}
		
		// Also fires after a forced clear, so death and reset always announce the exit even if no
		// zone was active.
		if (!inBoostZone) {
			if (Event_Racer_ExitBoostZone != null) Event_Racer_ExitBoostZone();
		}
	}
	
	// no thrust zone
	private void IntoNoThrustZone(Collider2D c)
	{
		if (c == null) return;
		
		// extra logic if this is our FIRST no thrust zone
		if (!inNoThrustZone) {
			// prep the countdown timer
			noThrustZoneTimer = noThrustZoneTime;
			// spawn pop effect
			GameObject ripPopFX = Instantiate(GameManager.instance.FXPThrustPop, transform.position, transform.rotation);
			ripPopFX.transform.parent = transform;

			if (Event_Racer_IntoNoThrustZone != null) Event_Racer_IntoNoThrustZone();
		}
		
		NoThrustZone zone = c.transform.parent.GetComponent<NoThrustZone>();
		if (!currentNoThrustZones.Contains(zone)) {
			currentNoThrustZones.Add(zone);
		}
	}
	
	private void ExitNoThrustZone(Collider2D c, bool force = false)
	{
		if (force) { // force clear
			currentNoThrustZones.Clear();
		} else {
			if (c) {
				NoThrustZone zone = c.transform.parent.GetComponent<NoThrustZone>();
				currentNoThrustZones.Remove(zone);
			}
		}
		
		// Leaving the last zone refills the countdown and overlay so the next entry starts a full
		// 3 seconds.
		if (!inNoThrustZone) {
			// prep the countdown timer
			noThrustZoneTimer = noThrustZoneTime;
			
			// cutoff death overlay
			if (evaporateOverlay) {
				evaporateOverlay.Set(1, force);
			}
			
			if (Event_Racer_ExitNoThrustZone != null) Event_Racer_ExitNoThrustZone();
		}
	}
	
	// push zone
	private void IntoPushZone(Collider2D c)
	{
		if (c == null) return;
		
		if (!inPushZone) {
			if (Event_Racer_IntoPushZone != null) Event_Racer_IntoPushZone();
		}
		
		PushZone zone = c.transform.parent.GetComponent<PushZone>();
		if (!currentPushZones.Contains(zone)) {
			currentPushZones.Add(zone);
		}
		
		// update particle control
		if (inPushZone && fxPushZoneParticles) {
			fxPushZoneParticles.Show(zone);
		}
	}
	
	private void ExitPushZone(Collider2D c, bool force = false)
	{
		if (force) { // force clear
			currentPushZones.Clear();
		} else {
			if (c) {
				PushZone zone = c.transform.parent.GetComponent<PushZone>();
				currentPushZones.Remove(zone);
			}
		}
		
		if (!inPushZone) {
			if (fxPushZoneParticles) {
				fxPushZoneParticles.Hide();
			}
			
			if (Event_Racer_ExitPushZone != null) Event_Racer_ExitPushZone();
		}
	}
	
	// called via UI button X
	public void Restart()
	{
		preferredShedPos = null;
		ChallengeManager.instance.NotifyRestart(gameObject);
	}
	
	public void NotifyDeath()
	{
		ChallengeManager.instance.NotifyDeath(gameObject);
	}
	
	// restart the challenge
	public void ResetRacer()
	{
		isAlive = true;
		
		// work out if trail should start at last known good position, or at death position (usually needed at finish line or custom visual shed pos)
		if (preferredShedPos.HasValue && positionLastFrame.HasValue) {
			{
				Vector2 diff = (Vector2)transform.position - preferredShedPos.Value;
				float shedPosSqrDist = diff.sqrMagnitude;
				diff = (Vector2)transform.position - positionLastFrame.Value;
				if (shedPosSqrDist > diff.sqrMagnitude) { // this is the CLOSER position, revert to defaults
					preferredShedPos = null;
				}
			}
		}
		racerThruster.RefreshTrails(preferredShedPos);
		preferredShedPos = null; // clear for next time
		
		// restart position
		StartCoroutine(TeleportTo(originalPosition, originalRotation));
		
		// clear keys
		keyList.Clear();
		
		// clear no thrust
		ExitNoThrustZone(null, true);
		
		// clear boosts
		ExitBoostZone(null, true);
		
		// clear push
		ExitPushZone(null, true);
		
		// clear achievement tracking flags
		neverTurnedLeft = true;
		noCollisions = true;

		if (Event_Racer_Reset != null) Event_Racer_Reset();
	}
	
	public void KillRacer()
	{
		isAlive = false;
		
		if (Event_Racer_Death != null) Event_Racer_Death();		
	}
	
	private void SpawnEvaporateOverlay()
	{
		GameObject go = Instantiate(UIEvaporateOverlayRef, transform.position, Quaternion.identity);
		go.transform.SetParent(transform.parent);
		evaporateOverlay = go.GetComponent<UIEvaporateOverlay>();
		evaporateOverlay.SetFollowTarget(gameObject);
		evaporateOverlay.Set(1f, true);
	}
	
	private void SpawnFXPushZoneParticles()
	{
		GameObject go = Instantiate(FXPushZoneParticlesRef, transform.position, Quaternion.identity);
		go.transform.SetParent(transform.parent);
		fxPushZoneParticles = go.GetComponent<FXPushZoneParticles>();
		fxPushZoneParticles.SetFollowTarget(gameObject);
	}
	
	public void CreateFXPSpawnBurst()
	{
		// particle emitter, just one burst
		GameObject burst = Instantiate(GameManager.instance.FXPSpawnBurst, transform.position, Quaternion.identity);
		burst.transform.parent = transform.parent; // not a parent of original so that we destroy one but not other
	}
	
	public void CreateFXPSpawnBurstSmall()
	{
		// particle emitter, just one burst
		GameObject burst = Instantiate(GameManager.instance.FXPSpawnBurstSmall, transform.position, Quaternion.identity);
		burst.transform.parent = transform.parent; // not a parent of original so that we destroy one but not other
	}
	
	public void CreateFXPFinishBurst()
	{
		// particle emitter, just one burst
		GameObject burst = Instantiate(GameManager.instance.FXPFinishBurst, transform.position, Quaternion.identity);
		burst.transform.parent = transform.parent; // not a parent of original so that we destroy one but not other
	}
	
	public void CreateFXDeath()
	{
		// particle emitter, just one burst
		GameObject burst = Instantiate(GameManager.instance.FXDeath, transform.position, Quaternion.identity);
		burst.transform.parent = transform.parent; // not a parent of original so that we destroy one but not other
	}

	//replace to start pos for restart
	private IEnumerator TeleportTo(Vector3 pos, Quaternion rot)
	{
		rbody.position = pos;
		rbody.rotation = rot.eulerAngles.z;
		rbody.velocity = Vector2.zero;
		rbody.angularVelocity = 0f;
		
		// synch system always on for actual racers, so we must move the visual gameobject
		transform.position = pos;
		transform.rotation = rot;

		// prepare racer for first position check as we return to challenge to prevent it having to shift the entire length of the challenge!
		positionLastFrame = null;
		
		// Cleared again after a frame in case a physics step recorded a position during the move.
		yield return null; // wait 1 frame to make sure player doesn't "shed" / ignore their return height...
		positionLastFrame = null;
	}
	
	public void TeleportRacer(Vector3 pos, Quaternion rot)
	{
		StartCoroutine(TeleportTo(pos, rot));
	}

	private class ThrustVector
	{
		private Transform trans; // if the racer ever rotates we need to allow mechanism to work
		private Vector2 posL;
		private Vector2 facingL;
		
		public Vector2 pos;
		public Vector2 vector;
		public float length;
		public float strength;
		public float hitDist = 1f;
		public bool hit = false;
		public Vector2 hitNormal;
		public RaycastHit2D lastHit;
		
		private static int layerMask;
		
		public ThrustVector(Transform parentTransform, Vector2 pos, Vector2 facing, float length, float strength)
		{
			trans = parentTransform;
			this.length = length;
			this.strength = strength;
			posL = pos;
			facingL = facing.normalized;
			
			// A static mask shared by all thrust vectors; every constructor sets the same value.
			layerMask = (1 << LayerMask.NameToLayer("TrackGeometry")) | (1 << LayerMask.NameToLayer("LevelObject"));
		}
		
		public void Update()
		{
			// update vector
			pos = trans.TransformPoint(posL);
			vector = trans.TransformDirection(facingL) * length;
			
			// update hit information
			hit = false;
			hitDist = 1f;
			// see https://docs.unity3d.com/ScriptReference/Physics2D.Raycast.html
			lastHit = Physics2D.Raycast(pos, vector.normalized, length, layerMask);
			// Only SurfaceStandard gives wall thrust; other surfaces on these layers leave hit
			// false and hitDist at 1.
			if (lastHit.collider && lastHit.collider.CompareTag("SurfaceStandard")) { // if geometry thrust hit, calculate distance
				hit = true;
				// hitDist is a 0..1 fraction of the ray length, so 1 minus it is 1 at the origin
				// and 0 at the tip.
				hitDist = lastHit.fraction;
				hitNormal = lastHit.normal;
			}
		}
	}
}
