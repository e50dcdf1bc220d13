/*
 * Spins an obstacle about a fixed pivot by driving its Rigidbody2D from the challenge's current
 * lap time, so the angle is a direct function of time and is never accumulated. Init turns the
 * speed setting or override into a period and the 32-step offset into a fraction of a turn.
 * FixedUpdate then sets the rotation from those values and pins the position, following any parent
 * transform. The ChallengeManager is picked up only once the level load completes; until then
 * FixedUpdate does nothing. Editor gizmos preview three nearby angles.
 */
using UnityEngine;

public class RotatingObstacleController : MonoBehaviour {

    /// <summary>
    /// Clockwise negates the computed angle, because positive z rotation in Unity is anticlockwise.
    /// </summary>
    public enum MovementDirection {
        Clockwise,
        AntiClockwise
    }

    /// <summary>
    /// Init maps each value to a period per full turn, in lap-time units: 0.5, 1, 3, 5 or 10.
    /// </summary>
    public enum MovementSpeed {
        SuperFast,
        Fast,
        Medium,
        Slow,
        SuperSlow
    }

    public MovementDirection movementDirection = MovementDirection.Clockwise;
    public MovementSpeed movementSpeed = MovementSpeed.Medium;
    private Rigidbody2D rbody;


    private ChallengeManager challengeManager;

    /// <summary>
    /// Movement offset in 32th parts of a cycle
    ///.
    /// </summary>
    [Range(0, 31)] public int movementOffsetStep = 0;
    /// <summary>
    /// Init overwrites this with movementOffsetStep / 32. Step 8, for example, gives 0.25, a
    /// quarter-turn head start.
    /// </summary>
    [HideInInspector] [Range(0f, 0.99f)] public float movementOffset = 0f;

    /// <summary>
    /// Any non-zero value replaces the enum period directly. A negative value reverses the spin,
    /// because the angle is time divided by the period.
    /// </summary>
    [Header("Movement Speed Override")]
    [Tooltip(
        "How long a full rotation takes - 0 has no effect\nSuperFast = 0.1f\nFast = 1f\nMedium = 3f\nSlow = 5f\nSuperSlow = 10f")]
    public float movementSpeedOverride = 0f;

    /// <summary>
    /// Captured in Init and again in Awake. FixedUpdate keeps the obstacle pinned to this local
    /// point.
    /// </summary>
    private Vector2 originalPosition;

    // Display Settings
    [Header("Display Settings")] public bool showCenter = true;

    // Internal - do not modify!
    [HideInInspector] [SerializeField] private float phase = 1f;

    // ─────────────────────────────────────────────────────────────────────────────
    //  Unity
    // ─────────────────────────────────────────────────────────────────────────────
    void OnEnable() {
        // Without a LevelManager nothing subscribes, challengeManager stays null, and the obstacle
        // never moves in play.
        if (LevelManager.instance) {
            LevelManager.instance.Event_LevelManager_LoadComplete += OnLevelManagerLoadComplete;
        }
    }

    void Awake() {
        // Init phase    
        Init();
        rbody = GetComponent<Rigidbody2D>();

        // Save position
        originalPosition = transform.localPosition;

        // Hide center?
        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        // showCenter toggles the pivot's mesh. Objects without a MeshRenderer skip this.
        if (meshRenderer) meshRenderer.enabled = showCenter;
    }

    void OnDisable() {
        UnsubscribeEvents();
    }

    private void OnLevelManagerLoadComplete() {
        LevelManager.instance.Event_LevelManager_LoadComplete -= OnLevelManagerLoadComplete;
        // This is the only place challengeManager is assigned, so the null check in FixedUpdate
        // holds the obstacle still until load completes.
        challengeManager = ChallengeManager.instance;
    }

    void UnsubscribeEvents() {
    }

    // ─────────────────────────────────────────────────────────────────────────────
    //  Performing movement via rigidbody2d for releavent time
    // ─────────────────────────────────────────────────────────────────────────────
    private void FixedUpdate() {
        if (challengeManager == null) {
            return;
        }
        
        // With a parent, the parent's z angle is added to the computed angle, and the stored local
        // pivot is converted to world space, which is what MovePosition expects. This keeps the
        // obstacle attached to a moving or rotated parent.
        if (transform.parent) {
            rbody.MoveRotation(transform.parent.eulerAngles.z +
                               CalculateRotation(
                                   challengeManager.GetCurrentLapTime()));

            rbody.MovePosition(transform.parent.TransformPoint(originalPosition));
        } else {
            rbody.MoveRotation(CalculateRotation(
                challengeManager.GetCurrentLapTime()));

            // Without a parent, local and world positions coincide, so originalPosition is used as
            // it is.
            rbody.MovePosition(originalPosition);
        }
    }

    // ─────────────────────────────────────────────────────────────────────────────
    //  Movement Calculation
    // ─────────────────────────────────────────────────────────────────────────────
    private float CalculateRotation(float time) {
        return CalculateRotationEx(time, phase, movementOffset);
    }

    /// <summary>
    /// Example: time 1.5, phase 3 and offset 0.25 give (0.5 + 0.25) * 360 = 270 degrees, returned
    /// as -270 for Clockwise. The angle keeps growing with time and is not wrapped.
    /// </summary>
    private float CalculateRotationEx(float time, float phase,
        float movementOffset) {
        // Calculate rotation of object
        float rot = (time / phase + movementOffset) * 360f;

        // Clockwise?
        if (movementDirection == MovementDirection.Clockwise) {
            rot *= -1f;
        }

        return rot;
    }

    // ─────────────────────────────────────────────────────────────────────────────
    //  Editor
    // ─────────────────────────────────────────────────────────────────────────────

    void OnDrawGizmos() {
        // Previews only in edit mode. Sampling at time 0 and 0.05 earlier shows both the starting
        // angle and the spin direction.
        if (Application.isPlaying) {
            return;
        }

        // Note that similarly to the actual movement code, 
        // the path/gizmo generation only calculates the difference
        // to the objects original position
        float rotNow = CalculateRotationEx(0, phase, movementOffset);
        float rotEarlier = CalculateRotationEx(-0.05f, phase, movementOffset);

        // Gizmo A - Local position at the given calculation time
        Gizmos.color = new Color(1f, 0, 0, 0.75f);
        // Each bar is drawn in a matrix rotated to the sampled angle and centred and scaled like
        // the object, so the 0.25 by 5 cube turns about the pivot.
        Matrix4x4 mat =
            Matrix4x4.TRS(transform.position, Quaternion.Euler(0, 0, rotNow),
                transform.lossyScale);
        Gizmos.matrix = mat;
        Gizmos.DrawCube(Vector3.zero, new Vector3(0.25f, 5f, 0.01f));

        // Gizmo B - Average of Local A and localy position a second before calculation time
        Gizmos.color = new Color(1f, 0, 0, 0.5f);
        mat = Matrix4x4.TRS(transform.position,
            Quaternion.Euler(0, 0, (rotNow + rotEarlier) / 2f), transform.lossyScale);
        Gizmos.matrix = mat;
        Gizmos.DrawCube(Vector3.zero, new Vector3(0.25f, 5f, 0.01f));

        // Gizmo C - Local position a second before calculation time
        Gizmos.color = new Color(1f, 0, 0, 0.25f);
        mat = Matrix4x4.TRS(transform.position, Quaternion.Euler(0, 0, rotEarlier),
            transform.lossyScale);
        Gizmos.matrix = mat;
        Gizmos.DrawCube(Vector3.zero, new Vector3(0.25f, 5f, 0.01f));
    }

    // Must be public as its accesed by the editor script
    public void RefreshRotationControllerData() {
        // Does nothing in play mode, so an editor refresh cannot change the running period or
        // offset.
        if (Application.isPlaying) {
            return;
        }

        Init();
    }

    /// <summary>
    /// Runs from Awake and from the editor refresh. It recomputes the pivot, offset and period from
    /// the inspector fields.
    /// </summary>
    private void Init() {
        // Init data
        originalPosition = transform.localPosition;
        movementOffset = movementOffsetStep / 32f;

        // Example: an override of 0 with Slow gives phase 5, while an override of 2 gives phase 2
        // whatever the enum says.
        if (movementSpeedOverride != 0f) {
            phase = movementSpeedOverride;
        } else {
            switch (movementSpeed) {
                case MovementSpeed.SuperFast:
                    phase = 0.5f;
                    break;
                case MovementSpeed.Fast:
                    phase = 1f;
                    break;
                case MovementSpeed.Medium:
                    phase = 3f;
                    break;
                case MovementSpeed.Slow:
                    phase = 5f;
                    break;
                case MovementSpeed.SuperSlow:
                    phase = 10f;
                    break;
            }
        }
    }
}
