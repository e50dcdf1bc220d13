// Stand-in for Unity's UnityEngine.Physics2D, Physics, RaycastHit2D, Collision2D and ContactPoint2D (plain re-implementation for the host; not Unity's code).
// Queries and shape geometry; the fixed step (integration, contacts, messages) is in Physics2DStep.cs.
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float fraction { get; set; }
        public float distance { get; set; }
        public Collider2D collider { get; internal set; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public struct ContactPoint2D
    {
        internal ContactPoint2D(Vector2 point, Vector2 normal, Collider2D collider, Collider2D otherCollider)
        {
            this.point = point; this.normal = normal; this.collider = collider; this.otherCollider = otherCollider;
        }
        public Vector2 point { get; }
        public Vector2 normal { get; }
        public Collider2D collider { get; }
        public Collider2D otherCollider { get; }
    }

    // What a script receives in OnCollisionEnter2D: collider is the other one, otherCollider the script's own;
    // contact normals point away from the other collider, towards the receiver.
    public class Collision2D
    {
        internal Collision2D(Collider2D collider, Collider2D otherCollider, ContactPoint2D[] contacts, Vector2 relativeVelocity)
        {
            this.collider = collider; this.otherCollider = otherCollider; this.contacts = contacts; this.relativeVelocity = relativeVelocity;
        }
        public Collider2D collider { get; }
        public Collider2D otherCollider { get; }
        public ContactPoint2D[] contacts { get; }
        public Vector2 relativeVelocity { get; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }

    public static partial class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        // Nearest hit along the ray among live colliders on the masked layers (triggers too). A ray that starts
        // inside a circle or box hits it at the origin (Unity's queriesStartInColliders).
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var best = default(RaycastHit2D);
            float len = direction.magnitude;
            if (len < 1e-6f || distance < 0f) return best;
            Vector2 dir = direction / len;
            float max = Mathf.Min(distance, 1e6f), bestT = float.PositiveInfinity;
            Vector2 end = origin + dir * max, lo = Vector2.Min(origin, end), hi = Vector2.Max(origin, end);
            registry.RemoveAll(c => c.m_Destroyed);
            foreach (Collider2D c in registry)
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || !c.enabled) continue;
                c.World();
                if (c.m_Min.x > hi.x || c.m_Min.y > hi.y || c.m_Max.x < lo.x || c.m_Max.y < lo.y || !Live(c)) continue;
                if (!RayShape(c, origin, dir, max, out float t, out Vector2 n) || t >= bestT) continue;
                bestT = t;
                best = new RaycastHit2D { collider = c, point = origin + dir * t, normal = n, distance = t, fraction = max > 0f ? t / max : 0f };
            }
            return best;
        }

        static bool RayShape(Collider2D c, Vector2 o, Vector2 dir, float max, out float t, out Vector2 n)
        {
            t = 0f; n = -dir;
            Vector2[] p = c.m_World;
            if (c is CircleCollider2D)
            {
                Vector2 f = o - p[0];
                float r = c.m_Radius, b = Vector2.Dot(f, dir), q = f.sqrMagnitude - r * r;
                if (q < 0f) return true;
                float disc = b * b - q;
                if (disc < 0f) return false;
                t = -b - Mathf.Sqrt(disc);
                if (t < 0f || t > max) return false;
                n = (o + dir * t - p[0]).normalized;
                return true;
            }
            if (c.closed && Inside(p, o)) return true;
            bool hit = false;
            t = float.PositiveInfinity;
            for (int i = 0, k = Sides(p, c.closed); i < k; i++)
            {
                Vector2 a = p[i], e = p[(i + 1) % p.Length];
                if (!Cross(o, dir * max, a, e, out float s) || s * max >= t) continue;
                hit = true; t = s * max;
                n = Perp(e - a);
                if (Vector2.Dot(n, dir) > 0f) n = -n;
            }
            return hit;
        }

        // ---- shapes and geometry ----

        // Every collider made (Collider2D's constructor adds it); destroyed ones are dropped as they are met.
        internal static readonly List<Collider2D> registry = new List<Collider2D>();

        // Enabled colliders on active objects on the masked layers, less those whose body is not simulated
        // (Live), with their world shapes brought up to date.
        internal static List<Collider2D> Colliders(int layerMask)
        {
            registry.RemoveAll(c => c.m_Destroyed);
            var list = new List<Collider2D>();
            foreach (Collider2D c in registry)
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.enabled && Live(c)) { c.World(); list.Add(c); }
            return list;
        }

        static bool Live(Collider2D c)
        {
            if (!c.gameObject.activeInHierarchy) return false;
            Rigidbody2D rb = c.attachedRigidbody;
            return rb == null || rb.simulated;
        }

        static int Sides(Vector2[] p, bool closed) => closed ? (p.Length > 2 ? p.Length : 0) : p.Length - 1;
        static float Det(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;
        static Vector2 Perp(Vector2 v) => new Vector2(-v.y, v.x).normalized;

        // Does p + r*t (t in 0..1) cross the segment a-b? t is where.
        static bool Cross(Vector2 p, Vector2 r, Vector2 a, Vector2 b, out float t)
        {
            Vector2 s = b - a, q = a - p;
            float den = Det(r, s);
            t = 0f;
            if (Mathf.Abs(den) < 1e-12f) return false;
            t = Det(q, s) / den;
            float u = Det(q, r) / den;
            return t >= 0f && t <= 1f && u >= 0f && u <= 1f;
        }

        static Vector2 Closest(Vector2 a, Vector2 b, Vector2 p)
        {
            Vector2 ab = b - a;
            float l = ab.sqrMagnitude;
            return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector2.Dot(p - a, ab) / l);
        }

        static bool Inside(Vector2[] poly, Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                if ((poly[i].y > p.y) != (poly[j].y > p.y) &&
                    p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x) inside = !inside;
            return inside && poly.Length > 2;
        }

        // Circle (centre m, radius r) against collider d: normal out of d towards the circle, depth of overlap
        // (negative within the contact slop), point on d. prev = the centre before this step's move, so a fast
        // circle whose centre crossed a side is caught on the side it came from.
        const float Slop = 0.005f;
        static bool Touch(Vector2 m, float r, Vector2? prev, Collider2D d, out Vector2 n, out float depth, out Vector2 point)
        {
            Vector2[] p = d.m_World;
            if (d is CircleCollider2D)
            {
                Vector2 k = p[0], v = m - k;
                float rd = d.m_Radius, l = v.magnitude;
                n = l > 1e-6f ? v / l : Vector2.up;
                depth = r + rd - l; point = k + n * rd;
                return depth > -Slop;
            }
            bool closed = d.closed;
            int sides = Sides(p, closed);
            n = Vector2.up; depth = 0f; point = m;
            if (sides <= 0) return false;
            if (prev.HasValue && !(closed && Inside(p, prev.Value)))
            {
                Vector2 from = prev.Value;
                float bestT = 2f;
                for (int i = 0; i < sides; i++)
                {
                    Vector2 a = p[i], b = p[(i + 1) % p.Length];
                    if (!Cross(from, m - from, a, b, out float t) || t >= bestT) continue;
                    bestT = t;
                    n = Perp(b - a);
                    if (Vector2.Dot(from - a, n) < 0f) n = -n;
                    point = from + (m - from) * t;
                    depth = r - Vector2.Dot(m - a, n);
                }
                if (bestT <= 1f) return true;
            }
            float best = float.PositiveInfinity;
            Vector2 side = Vector2.right;
            for (int i = 0; i < sides; i++)
            {
                Vector2 a = p[i], b = p[(i + 1) % p.Length], q = Closest(a, b, m);
                float dd = (m - q).sqrMagnitude;
                if (dd < best) { best = dd; point = q; side = b - a; }
            }
            float dist = Mathf.Sqrt(best);
            bool inside = closed && Inside(p, m);
            if (dist > 1e-6f) n = (inside ? point - m : m - point) / dist;
            else { n = Perp(side); if (closed && Inside(p, m + n * 1e-3f)) n = -n; }
            depth = inside ? r + dist : r - dist;
            return depth > -Slop;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
    }
}
