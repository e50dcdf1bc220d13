// Stand-in for Unity's UnityEngine.Renderer, MeshRenderer, MeshFilter, SpriteRenderer, LineRenderer and TrailRenderer (plain re-implementation for the host; not Unity's code).
// Data only: they keep what the code sets and draw nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        Material m_Material;
        [System.NonSerialized] Material m_Owned;

        public Material sharedMaterial { get => m_Material; set => m_Material = value; }

        // First read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (m_Material != null && !ReferenceEquals(m_Material, m_Owned))
                {
                    m_Owned = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                    m_Material = m_Owned;
                }
                return m_Material;
            }
            set { m_Material = value; m_Owned = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>
    /// Empty in this stub, unlike Unity's MeshFilter, which holds the mesh that a MeshRenderer
    /// draws through its mesh and sharedMesh properties.
    /// </summary>
    public class MeshFilter : Component
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = { Vector3.zero, new Vector3(0, 0, 1) };
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public bool useWorldSpace { get; set; } = true;

        public int positionCount
        {
            get => m_Positions.Length;
            set { var p = new Vector3[value]; System.Array.Copy(m_Positions, p, System.Math.Min(value, m_Positions.Length)); m_Positions = p; }
        }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;

        [System.Obsolete] public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
        [System.Obsolete] public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        [System.Obsolete] public void SetVertexCount(int count) => positionCount = count;
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public bool autodestruct { get; set; }
    }
}
