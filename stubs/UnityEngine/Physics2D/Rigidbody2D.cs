// Stand-in for Unity's UnityEngine.Rigidbody2D and its enums (plain re-implementation for the host; not Unity's code).
// Holds the body's state; forces are accumulated for Physics2D.InternalStep to integrate.
namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum RigidbodyInterpolation2D { None = 0, Interpolate = 1, Extrapolate = 2 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public class Rigidbody2D : Component
    {
        internal Rigidbody2D() { Physics2D.bodies.Add(this); }

        [field: System.NonSerialized] public Vector2 velocity { get; set; }
        [field: System.NonSerialized] public float angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float gravityScale { get; set; } = 1f;
        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;
        public RigidbodyInterpolation2D interpolation { get; set; }
        public bool simulated { get; set; } = true;

        public bool isKinematic
        {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        // Moment of inertia about the body's position: from a CircleCollider2D (solid disc) if present.
        public float inertia
        {
            get
            {
                // Only a CircleCollider2D is read here, with radius 0.5 when there is none,
                // whereas Unity derives automatic inertia from the shapes of all attached
                // colliders.
                if (m_Inertia > 0f) return m_Inertia;
                var c = GetComponent<CircleCollider2D>();
                float r = c != null ? c.worldRadius : 0.5f;
                return Mathf.Max(0.5f * mass * r * r, 1e-4f);
            }
            set => m_Inertia = value;
        }
        float m_Inertia;

        // Body pose lives on the Transform.
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public float rotation
        {
            get => transform.eulerAngles.z;
            set => transform.rotation = Quaternion.Euler(0f, 0f, value);
        }

        // Pending work for the next physics step (not copied by Instantiate).
        [System.NonSerialized] internal Vector2 accumulatedForce;
        [System.NonSerialized] internal float accumulatedTorque;
        [System.NonSerialized] internal Vector2? movePositionTarget;
        [System.NonSerialized] internal float? moveRotationTarget;

        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) velocity += force / mass;
            else accumulatedForce += force;
        }

        public void AddTorque(float torque) => AddTorque(torque, ForceMode2D.Force);
        public void AddTorque(float torque, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) angularVelocity += torque / inertia * Mathf.Rad2Deg;
            else accumulatedTorque += torque;
        }

        public void AddForceAtPosition(Vector2 force, Vector2 point) => AddForceAtPosition(force, point, ForceMode2D.Force);
        public void AddForceAtPosition(Vector2 force, Vector2 point, ForceMode2D mode)
        {
            Vector2 r = point - position;
            AddForce(force, mode);
            AddTorque(r.x * force.y - r.y * force.x, mode);
        }

        public Vector2 GetPointVelocity(Vector2 point)
        {
            Vector2 r = point - position;
            float w = angularVelocity * Mathf.Deg2Rad;
            return velocity + new Vector2(-w * r.y, w * r.x);
        }

        public void MovePosition(Vector2 position) => movePositionTarget = position;
        public void MoveRotation(float angle) => moveRotationTarget = angle;
    }
}
