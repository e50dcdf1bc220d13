// Stand-in for Vectrosity's VectorLine (plain re-implementation for the host; not Vectrosity's code).
// Keeps the points, colours, widths and settings it is given; draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous, Discrete }

    public enum Joins { None, Weld }

    public class VectorLine
    {
        static Camera camera3D;

        public string name;
        public List<Vector3> points3;
        public Texture texture;
        public float lineWidth;
        public LineType lineType;
        public Joins joins;
        public Material material;
        public int layer;
        public float textureScale;
        public bool continuousTexture;
        public Transform drawTransform;
        public List<Color32> colors = new List<Color32>();
        public List<float> widths = new List<float>();
        public bool autoDraw;
        public int drawCount;

        public VectorLine(string name, List<Vector3> points, Texture texture, float width, LineType lineType, Joins joins = Joins.None)
        {
            this.name = name;
            points3 = points;
            this.texture = texture;
            lineWidth = width;
            this.lineType = lineType;
            this.joins = joins;
        }

        public static void SetCamera3D(Camera camera) => camera3D = camera;

        public static void Destroy(ref VectorLine line) => line = null;

        public void SetColors(List<Color32> lineColors) => colors = new List<Color32>(lineColors);

        public void SetWidths(List<float> lineWidths) => widths = new List<float>(lineWidths);

        public void Draw3D() => drawCount++;

        // Vectrosity redraws such a line every frame; the stand-in only notes it.
        public void Draw3DAuto()
        {
            autoDraw = true;
            drawCount++;
        }
    }
}
