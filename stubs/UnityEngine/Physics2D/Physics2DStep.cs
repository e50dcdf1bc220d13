// Stand-in for Unity's 2D physics step (plain re-implementation for the host; not Unity's code).
// Per fixed step: integrate bodies, then test each body's circle colliders against every other collider;
// trigger pairs get OnTriggerEnter2D/Exit2D, solid pairs with a dynamic body are pushed apart, lose the
// approaching speed (no bounce, no friction) and get OnCollisionEnter2D on the first touching step.
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public static partial class Physics2D
    {
        // Pairs touching after the last step (first = the body's circle), and whether each is a trigger pair.
        static Dictionary<(Collider2D, Collider2D), bool> touching = new Dictionary<(Collider2D, Collider2D), bool>();

        // Every body made (Rigidbody2D's constructor adds it); destroyed ones are dropped as they are met.
        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();

        // Called by StandIn.Engine.Reset: physics statics back to a fresh boot.
        internal static void ResetState()
        {
            gravity = new Vector2(0f, -9.81f);
            Physics.gravity = new Vector3(0f, -9.81f, 0f);
            Random.InitState(0);
            touching.Clear();
            registry.Clear();
            bodies.Clear();
        }

        // Called by the frame loop once per fixed step, after FixedUpdate.
        internal static void InternalStep(float dt)
        {
            var moved = new Dictionary<Rigidbody2D, Vector2>();
            foreach (Rigidbody2D rb in bodies.ToArray())
                if (rb.m_Destroyed) bodies.Remove(rb);
                else if (rb.simulated && rb.gameObject.activeInHierarchy) moved[rb] = Integrate(rb, dt);

            var now = new Dictionary<(Collider2D, Collider2D), bool>();
            var sends = new List<(Collider2D to, string message, object arg)>();
            List<Collider2D> all = Colliders(~0);
            var done = new HashSet<Collider2D>();
            foreach (Collider2D c in all)
            {
                Rigidbody2D rb = c.attachedRigidbody;
                if (!(c is CircleCollider2D) || rb == null || rb.bodyType == RigidbodyType2D.Static) continue;
                done.Add(c);
                bool dynC = rb.bodyType == RigidbodyType2D.Dynamic;
                moved.TryGetValue(rb, out Vector2 step);
                foreach (Collider2D d in all)
                {
                    if (done.Contains(d)) continue;
                    c.World(); d.World();
                    Vector2 m = c.m_World[0], from = m - step, ext = Vector2.one * (c.m_Radius + Slop);
                    Vector2 lo = Vector2.Min(m, from) - ext, hi = Vector2.Max(m, from) + ext;
                    if (d.m_Min.x > hi.x || d.m_Min.y > hi.y || d.m_Max.x < lo.x || d.m_Max.y < lo.y) continue;
                    Rigidbody2D rd = d.attachedRigidbody;
                    bool trigger = c.isTrigger || d.isTrigger, dynD = rd != null && rd.bodyType == RigidbodyType2D.Dynamic;
                    if (rd == rb || !trigger && !dynC && !dynD) continue;
                    Vector2? prev = !trigger && dynC && step.sqrMagnitude > 0f ? from : (Vector2?)null;
                    if (!Touch(m, c.m_Radius, prev, d, out Vector2 n, out float depth, out Vector2 point)) continue;
                    bool fresh = !touching.ContainsKey((c, d)) && !touching.ContainsKey((d, c));
                    now[(c, d)] = trigger;
                    if (trigger)
                    {
                        if (fresh) { sends.Add((c, "OnTriggerEnter2D", d)); sends.Add((d, "OnTriggerEnter2D", c)); }
                        continue;
                    }
                    Vector2 vc = rb.velocity, vd = rd != null ? rd.velocity : Vector2.zero;
                    float ic = dynC ? 1f / rb.mass : 0f, id = dynD ? 1f / rd.mass : 0f, sum = ic + id;
                    if (depth > 0f)
                    {
                        if (dynC) rb.position += n * (depth * ic / sum);
                        if (dynD) rd.position -= n * (depth * id / sum);
                    }
                    float vn = Vector2.Dot(vc - vd, n);
                    if (vn < 0f)
                    {
                        if (dynC) rb.velocity = vc - n * (vn * ic / sum);
                        if (dynD) rd.velocity = vd + n * (vn * id / sum);
                    }
                    if (!fresh) continue;
                    sends.Add((c, "OnCollisionEnter2D", new Collision2D(d, c, new[] { new ContactPoint2D(point, n, d, c) }, vd - vc)));
                    sends.Add((d, "OnCollisionEnter2D", new Collision2D(c, d, new[] { new ContactPoint2D(point, -n, c, d) }, vc - vd)));
                }
            }
            // Pairs that parted, or whose collider was disabled or destroyed.
            foreach (var kv in touching)
                if (kv.Value && !now.ContainsKey(kv.Key) && !now.ContainsKey((kv.Key.Item2, kv.Key.Item1)))
                {
                    sends.Add((kv.Key.Item1, "OnTriggerExit2D", kv.Key.Item2));
                    sends.Add((kv.Key.Item2, "OnTriggerExit2D", kv.Key.Item1));
                }
            touching = now;

            // To the collider's object, and to the object holding its body when that is another one.
            foreach (var (to, message, arg) in sends)
            {
                GameObject go = to.gameObject;
                Rigidbody2D body = to.attachedRigidbody;
                go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
                if (body != null && body.gameObject != go) body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            }
        }

        // Dynamic: force and gravity into velocity, then drag; dynamic and kinematic bodies move by their
        // velocities (as in Unity), or to a MovePosition/MoveRotation target. Returns how far the body moved.
        static Vector2 Integrate(Rigidbody2D rb, float dt)
        {
            Vector2 from = rb.position;
            if (rb.bodyType == RigidbodyType2D.Dynamic)
            {
                Vector2 v = rb.velocity + (rb.accumulatedForce / rb.mass + gravity * rb.gravityScale) * dt;
                float w = rb.angularVelocity + rb.accumulatedTorque / rb.inertia * Mathf.Rad2Deg * dt;
                rb.velocity = v * (1f / (1f + dt * rb.drag));
                rb.angularVelocity = w * (1f / (1f + dt * rb.angularDrag));
            }
            if (rb.bodyType != RigidbodyType2D.Static)
            {
                Vector2 v = rb.velocity;
                if (rb.movePositionTarget.HasValue) rb.position = rb.movePositionTarget.Value;
                else if (v.x != 0f || v.y != 0f) rb.position = from + v * dt;
                if (rb.moveRotationTarget.HasValue) rb.rotation = rb.moveRotationTarget.Value;
                else if (rb.angularVelocity != 0f) rb.rotation += rb.angularVelocity * dt;
            }
            rb.accumulatedForce = Vector2.zero; rb.accumulatedTorque = 0f;
            rb.movePositionTarget = null; rb.moveRotationTarget = null;
            return rb.position - from;
        }
    }
}
