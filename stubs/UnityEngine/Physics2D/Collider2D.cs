// Stand-in for Unity's UnityEngine.Collider2D and its shapes (plain re-implementation for the host; not Unity's code).
// Shapes are kept in local space; world-space helpers are for Physics2D.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public bool usedByEffector { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        public virtual Bounds bounds => new Bounds(transform.TransformPoint(offset), Vector3.zero);

        internal float worldScale
        {
            get { Vector3 s = transform.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); }
        }

        internal static Bounds BoundsOf(Vector2[] world)
        {
            if (world.Length == 0) return new Bounds();
            var b = new Bounds(world[0], Vector3.zero);
            foreach (var p in world) b.Encapsulate(p);
            return b;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal Vector2 worldCenter => transform.TransformPoint(offset);
        internal float worldRadius => radius * worldScale;
        public override Bounds bounds { get { float r = worldRadius * 2f; return new Bounds(worldCenter, new Vector3(r, r, 0f)); } }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal Vector2[] worldCorners
        {
            get
            {
                Vector2 h = size * 0.5f;
                return new Vector2[]
                {
                    transform.TransformPoint(offset + new Vector2(-h.x, -h.y)), transform.TransformPoint(offset + new Vector2(h.x, -h.y)),
                    transform.TransformPoint(offset + new Vector2(h.x, h.y)), transform.TransformPoint(offset + new Vector2(-h.x, h.y))
                };
            }
        }
        public override Bounds bounds => BoundsOf(worldCorners);
    }

    public class EdgeCollider2D : Collider2D
    {
        Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
        public Vector2[] points { get => (Vector2[])m_Points.Clone(); set => m_Points = (Vector2[])value.Clone(); }
        internal Vector2[] worldPoints
        {
            get
            {
                var w = new Vector2[m_Points.Length];
                for (int i = 0; i < w.Length; i++) w[i] = transform.TransformPoint(m_Points[i] + offset);
                return w;
            }
        }
        public override Bounds bounds => BoundsOf(worldPoints);
    }

    public class PolygonCollider2D : Collider2D
    {
        Vector2[] m_Points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
        public Vector2[] points { get => (Vector2[])m_Points.Clone(); set => m_Points = (Vector2[])value.Clone(); }
        internal Vector2[] worldPoints
        {
            get
            {
                var w = new Vector2[m_Points.Length];
                for (int i = 0; i < w.Length; i++) w[i] = transform.TransformPoint(m_Points[i] + offset);
                return w;
            }
        }
        public override Bounds bounds => BoundsOf(worldPoints);
    }
}
