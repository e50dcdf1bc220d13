// Stand-in for Unity's UnityEngine.Collider2D and its shapes (plain re-implementation for the host; not Unity's code).
// Shapes are kept in local space; Physics2D reads the world shape through World(), which is kept until the
// transform chain (local position, rotation, scale, parents) or the shape changes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Collider2D also has bounds, density, sharedMaterial, OverlapPoint, IsTouching and
    /// more. This stub has only offset, the two flags, attachedRigidbody and the world-shape cache
    /// that Physics2D reads.
    /// </summary>
    public class Collider2D : Behaviour
    {
        // Local points (plus the offset) in world space, for the edge shape.
        internal Vector2[] ToWorld(Vector2[] local)
        {
            var w = new Vector2[local.Length];
            for (int i = 0; i < w.Length; i++) w[i] = transform.TransformPoint(local[i] + offset);
            return w;
        }

        internal Collider2D() { Physics2D.registry.Add(this); }

        public bool isTrigger { get; set; }
        public bool usedByEffector { get; set; }
        Vector2 m_Offset;
        public Vector2 offset { get => m_Offset; set { m_Offset = value; m_Chain = null; } }

        // The body on this object or the nearest parent.
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_Parent)
                    foreach (Component c in t.gameObject.m_Components)
                        if (c is Rigidbody2D rb && !rb.m_Destroyed) return rb;
                return null;
            }
        }

        internal float worldScale
        {
            get { Vector3 s = transform.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); }
        }

        // ---- world shape for Physics2D: circle = centre + radius; others = outline points (closed unless edge) ----
        [NonSerialized] internal Vector2[] m_World;
        [NonSerialized] internal float m_Radius;
        [NonSerialized] internal Vector2 m_Min, m_Max;
        [NonSerialized] internal Transform[] m_Chain;   // null = shape changed, rebuild
        [NonSerialized] Vector3[] m_Pose;   // per chain node: local position, rotation (x,y,z; w), scale

        internal virtual Vector2[] WorldShape() => new Vector2[] { transform.TransformPoint(offset) };
        internal bool closed => !(this is EdgeCollider2D);

        internal void World()
        {
            if (m_Chain != null && Same()) return;
            var chain = new List<Transform>();
            for (Transform t = m_GameObject.m_Transform; t is object; t = t.m_Parent) chain.Add(t);
            m_Chain = chain.ToArray();
            m_Pose = new Vector3[m_Chain.Length * 4];
            for (int i = 0; i < m_Chain.Length; i++)
            {
                Transform t = m_Chain[i];
                Quaternion q = t.m_LocalRotation;
                m_Pose[i * 4] = t.m_LocalPosition; m_Pose[i * 4 + 1] = new Vector3(q.x, q.y, q.z);
                m_Pose[i * 4 + 2] = new Vector3(q.w, 0f, 0f); m_Pose[i * 4 + 3] = t.m_LocalScale;
            }
            m_World = WorldShape();
            m_Radius = this is CircleCollider2D c ? c.worldRadius : 0f;
            m_Min = m_Max = m_World.Length > 0 ? m_World[0] : Vector2.zero;
            foreach (Vector2 p in m_World) { m_Min = Vector2.Min(m_Min, p); m_Max = Vector2.Max(m_Max, p); }
            m_Min -= Vector2.one * m_Radius; m_Max += Vector2.one * m_Radius;
        }

        bool Same()
        {
            Transform t = m_GameObject.m_Transform;
            for (int i = 0; i < m_Chain.Length; i++, t = t.m_Parent)
            {
                if (!ReferenceEquals(t, m_Chain[i])) return false;
                Vector3 p = t.m_LocalPosition, s = t.m_LocalScale, r = m_Pose[i * 4 + 1];
                Quaternion q = t.m_LocalRotation;
                Vector3 a = m_Pose[i * 4], b = m_Pose[i * 4 + 3];
                if (p.x != a.x || p.y != a.y || p.z != a.z || s.x != b.x || s.y != b.y || s.z != b.z
                    || q.x != r.x || q.y != r.y || q.z != r.z || q.w != m_Pose[i * 4 + 2].x) return false;
            }
            return t is null;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        float m_R = 0.5f;
        public float radius { get => m_R; set { m_R = value; m_Chain = null; } }
        internal float worldRadius => radius * worldScale;
    }

    /// <summary>
    /// Unity's BoxCollider2D also has edgeRadius, which rounds the corners. Here the box is always
    /// its four sharp corners.
    /// </summary>
    public class BoxCollider2D : Collider2D
    {
        Vector2 m_Size = Vector2.one;
        public Vector2 size { get => m_Size; set { m_Size = value; m_Chain = null; } }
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
        internal override Vector2[] WorldShape() => worldCorners;
    }

    /// <summary>
    /// Unity's EdgeCollider2D also has edgeRadius, which gives the line thickness. Here the edge is
    /// always the bare polyline through its points.
    /// </summary>
    public class EdgeCollider2D : Collider2D
    {
        Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
        public Vector2[] points { get => (Vector2[])m_Points.Clone(); set { m_Points = (Vector2[])value.Clone(); m_Chain = null; } }
        internal Vector2[] worldPoints => ToWorld(m_Points);
        internal override Vector2[] WorldShape() => worldPoints;
    }
}
