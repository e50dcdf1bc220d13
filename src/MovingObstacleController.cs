using UnityEngine;

/// <summary>
/// Drives a Rigidbody2D along a line or circle as a function of the challenge's current lap time,
/// so position depends only on that time and not on frames elapsed. Needs a Rigidbody2D and a
/// LineRenderer on this object.
/// </summary>
public class MovingObstacleController : MonoBehaviour {
    // ─────────────────────────────────────────────────────────────────────────────
    //  Public enums
    // ─────────────────────────────────────────────────────────────────────────────

    /// <summary>
    /// Direction of movement
    /// </summary>
    public enum MovementDirection {
        /// <summary>
        /// Vertical up-and-down movement
        /// </summary>
        UpAndDown,

        /// <summary>
        /// Horizontal left-and-right movement
        /// </summary>
        LeftAndRight,

        /// <summary>
        /// Diagonal left movement
        /// </summary>
        DiagonalLeft,

        /// <summary>
        /// Diagonal right movement
        /// </summary>
        DiagonalRight,

        /// <summary>
        /// Circular clockwise movement
        /// </summary>
        CircularClockwise,

        /// <summary>
        /// Circular anti-clockwise movement
        /// </summary>
        CircularAntiClockwise,
    }

    public MovementDirection movementDirection = MovementDirection.UpAndDown;

    /// <summary>
    /// How long a single movement cycle should take
    /// </summary>
    public enum MovementSpeed {
        /// <summary>
        /// 0.5 seconds per cycle
        /// </summary>
        SuperFast,

        /// <summary>
        /// 1.0 seconds per cycle
        /// </summary>
        Fast,

        /// <summary>
        /// 3.0 seconds per cycle
        /// </summary>
        Medium,

        /// <summary>
        /// 5.0 seconds per cycle
        /// </summary>
        Slow,

        /// <summary>
        /// 10.0 seconds per cycle
        /// </summary>
        SuperSlow
    }

    public MovementSpeed movementSpeed = MovementSpeed.Medium;
    public float movementRadius = 5f;
    private Rigidbody2D rbody;
    private Rigidbody2D parentRbody;
    private ChallengeManager challengeManager;


    /// <summary>
    /// Movement offset in 32th parts of a cycle
    ///.
    /// </summary>
    [Range(0, 31)] public int movementOffsetStep = 0;
    /// <summary>
    /// Set by Init from movementOffsetStep. Step 8 gives 0.25, a quarter cycle ahead.
    /// </summary>
    [HideInInspector] [Range(0f, 0.99f)] public float movementOffset = 0f;

    [Header("Movement Speed Override")]
    [Tooltip(
        "How long a full rotation takes - 0 has no effect\nSuperFast = 0.1f\nFast = 1f\nMedium = 3f\nSlow = 5f\nSuperSlow = 10f")]
    public float movementSpeedOverride = 0f;

    private Vector2 originalPosition;
    private float originalRotation;

    // Defines render complexity of the path to follow when rendering a path.
    // - Circular paths use 20 vertices + 0.5f for each unit of radius.
    // - Circular paths are capped at 60 vertices; other paths use 2.
    private const float renderComplexity = 0.5f;


    // Path Settings
    [System.Serializable]
    public class PathSettings {
        public bool showPath = true;
        public float pathWidth = 0.2f;
    }

    [Header("Path Settings")] public PathSettings pathSettings;
    /// <summary>
    /// Filled by GeneratePathVisual and read by CreateStandAlonePath, so Init must run before the
    /// path is built.
    /// </summary>
    private Vector2[] pathPoints;


    // Display Settings
    [Header("Display Settings")] public bool showCenter = true;

    // Internal - do not modify!
    [HideInInspector] [SerializeField] private float phase = 1f;

    // ─────────────────────────────────────────────────────────────────────────────
    //  Unity
    // ─────────────────────────────────────────────────────────────────────────────
    void OnEnable() {
        if (LevelManager.instance) {
            LevelManager.instance.Event_LevelManager_LoadComplete += OnLevelManagerLoadComplete;
        }
    }

    /// <summary>
    /// Init runs first because it fills pathPoints, which CreateStandAlonePath needs below.
    /// </summary>
    void Awake() {
        // Setup

        Init();
        rbody = GetComponent<Rigidbody2D>();
        originalPosition = transform.localPosition;
        originalRotation = transform.localRotation.eulerAngles.z;

        // Hide center?
        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        if (meshRenderer) meshRenderer.enabled = showCenter;

        // Create path?
        if (pathSettings.showPath) {
            // The path lives on a sibling object at this start position, so it stays put while
            // this object moves.
            CreateStandAlonePath();
        } else {
            // Hide built in path
            GetComponent<LineRenderer>().enabled = false;
        }

        // Always turn off the game object's LineRenderer!
        GetComponent<LineRenderer>().enabled = false;

        // Get a reference to a parent rbody if this object is part of a hierarchy
        if (transform.parent) {
            // A parent Rigidbody2D switches FixedUpdate to parent-relative motion.
            parentRbody = transform.parent.GetComponent<Rigidbody2D>();
        }
    }

    void OnDisable() {
        UnsubscribeEvents();
    }

    private void OnLevelManagerLoadComplete() {
        LevelManager.instance.Event_LevelManager_LoadComplete -= OnLevelManagerLoadComplete;
        // Movement starts only once this is set. If no LevelManager exists when enabled, it never
        // is, and the obstacle stays where it was placed.
        challengeManager = ChallengeManager.instance;
    }

    void UnsubscribeEvents() {
    }

    void CreateStandAlonePath() {
        // Create a new game object for the path
        var pathGo = new GameObject();
        pathGo.transform.parent = transform.parent;
        pathGo.transform.localPosition = transform.localPosition;

        var line = pathGo.AddComponent<LineRenderer>();
        line.sharedMaterial = GetComponent<LineRenderer>().sharedMaterial;
        line.SetWidth(pathSettings.pathWidth, pathSettings.pathWidth);
        // Local space, so the relative pathPoints become offsets from pathGo's position.
        line.useWorldSpace = false;

        // Set path points
        line.SetVertexCount(pathPoints.Length);

        for (int i = 0; i < pathPoints.Length; i++) {
            line.SetPosition(i, pathPoints[i]);
        }
    }

    // ─────────────────────────────────────────────────────────────────────────────
    //  Performing movement via rigidbody2d for releavent time
    // ─────────────────────────────────────────────────────────────────────────────
    private void FixedUpdate() {
        if (challengeManager == null) {
            return;
        }

        Vector2 offset =
            CalculateOffset(challengeManager.GetCurrentLapTime());

        // The placed spot plus the offset, in the parent's space if there is a parent
        Vector2 position = originalPosition + offset;
        if (transform.parent) position = transform.parent.TransformPoint(position);

        if (parentRbody) {
            // Add the values to the previous values so the rotation is being continued
            // Should an object be part of a moving hierarchy, apply its parents rotation
            // rotation for any relative offset
            rbody.MovePosition(position);
            rbody.MoveRotation(parentRbody.rotation);
        } else {
            // Just perform according to the moving obstacle settings
            rbody.MovePosition(position);
            rbody.MoveRotation(originalRotation + (transform.parent ? transform.parent.eulerAngles.z : 0f));
        }
    }

    // ─────────────────────────────────────────────────────────────────────────────
    //  Movement Calculation
    // ─────────────────────────────────────────────────────────────────────────────
    private Vector2 CalculateOffset(float time) {
        return CalculateOffsetEx(time, phase, movementOffset, movementRadius);
    }

    /// <summary>
    /// Maps time to a point on a circle of movementRadius, at (time / phase + movementOffset)
    /// cycles. Example: phase 3, time 0.75, offset 0 is a quarter cycle, so sine is 1, offsetY
    /// equals the radius, and offsetX is 0.
    /// </summary>
    private Vector2 CalculateOffsetEx(float time, float phase,
        float movementOffset, float movementRadius) {
        // Calculate y and x offsets!
        float offsetY = Mathf.Sin((time / phase + movementOffset) * 2f *
                                  Mathf.PI) * movementRadius;

        float offsetX = Mathf.Cos((time / phase + movementOffset) * 2f *
                                  Mathf.PI) * movementRadius;

        // Create movement vector
        Vector2 movement = Vector2.zero;

        switch (movementDirection) {
            case MovementDirection.UpAndDown:
                movement.y = offsetY;
                break;
            case MovementDirection.LeftAndRight:
                // The linear modes all use the sine, so each is at the centre at time 0 when there
                // is no offset.
                movement.x = offsetY;
                break;
            case MovementDirection.DiagonalLeft:
                movement.x = offsetY;
                movement.y = -offsetY;
                break;
            case MovementDirection.DiagonalRight:
                movement.x = offsetY;
                movement.y = offsetY;
                break;
            case MovementDirection.CircularClockwise:
                // x = sin, y = cos starts at the top and moves right, which is clockwise. Negating
                // x mirrors it to anticlockwise.
                movement.x = offsetY;
                movement.y = offsetX;
                break;
            case MovementDirection.CircularAntiClockwise:
                movement.x = -offsetY;
                movement.y = offsetX;
                break;
        }

        return movement;
    }

    // ─────────────────────────────────────────────────────────────────────────────
    //  Editor
    // ─────────────────────────────────────────────────────────────────────────────

    void OnDrawGizmos() {
        if (Application.isPlaying) {
            return;
        }

        // Note that similarly to the actual movement code, 
        // the path/gizmo generation only calculates the difference
        // to the objects original position
        Vector2 posNow = (Vector2) transform.position + CalculateOffsetEx(0, phase,
            movementOffset, movementRadius);
        Vector2 posBefore = (Vector2) transform.position + CalculateOffsetEx(-0.05f, phase,
            movementOffset, movementRadius);

        // Gizmo A - Local position at the given calculation time
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(posNow, 0.5f);

        // Gizmo B - Average of Local A and localy position a second before calculation time
        Gizmos.color = new Color(1f, 0, 0, 0.5f);
        Gizmos.DrawSphere((posNow + posBefore) / 2f, 0.5f);

        // Gizmo C - Local position a second before calculation time
        Gizmos.color = new Color(1f, 0, 0, 0.25f);
        Gizmos.DrawSphere(posBefore, 0.5f);
    }

    // Must be public as its accesed by the editor script
    public void RefreshMovementControllerData() {
        if (Application.isPlaying) {
            return;
        }

        Init();
    }

    private void Init() {
        // Init data 
        originalPosition = transform.localPosition;
        // Step 31 gives 0.96875, inside the 0–0.99 range.
        movementOffset = movementOffsetStep / 32f;

        // The override wins whenever it is nonzero. Zero falls back to a preset, which keeps phase
        // from being zero.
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

        GeneratePathVisual();
    }

    private void GeneratePathVisual() {
        // Create allocate buffer
        Vector2[] points = null;

        switch (movementDirection) {
            case MovementDirection.UpAndDown:
            case MovementDirection.LeftAndRight:
            case MovementDirection.DiagonalLeft:
            case MovementDirection.DiagonalRight:
                // Simple point to point movement
                points = new Vector2[2];

                // We can calculate the difference to the objects original position!
                points[0] = CalculateOffsetEx(0.25f, 1, 0, movementRadius);
                points[1] = CalculateOffsetEx(0.75f, 1, 0, movementRadius);
                break;

            case MovementDirection.CircularClockwise:
            case MovementDirection.CircularAntiClockwise:
                // Complicated circular simulation
                {
                    // Radius 5 gives 20 + 2 = 22 points. The cap of 60 is reached at radius 80.
                    int pointCount = 20 + (int) (movementRadius *
                                                 renderComplexity);

                    // Cap render complexity for circles
                    pointCount = Mathf.Min(pointCount, 60);

                    // One extra slot lets the last point repeat the first and close the loop.
                    points = new Vector2[pointCount + 1];

                    for (int p = 0; p < pointCount; p++) {
                        // We can calculate the difference to the objects original position!
                        points[p] = CalculateOffsetEx((float) p / pointCount, 1,
                            0, movementRadius);
                    }

                    // Last point = first point to create the circle
                    points[pointCount] = points[0];
                }

                break;
        }

        // Render the line
        if (points != null) {
            var line = GetComponent<LineRenderer>();
            line.SetWidth(pathSettings.pathWidth, pathSettings.pathWidth);

            line.SetVertexCount(points.Length);

            for (int i = 0; i < points.Length; i++) {
                // Points are relative!
                line.SetPosition(i, points[i]);
            }
        }

        // Stays null for a direction with no case above. The LineRenderer then keeps its previous
        // points.
        pathPoints = points;
    }
}
