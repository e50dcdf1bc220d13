using UnityEngine;
using UnityEngine.UI;

///<summary> a simple Image (not really but it should work) for adding as a raycast-able but invisible background object. Just make sure your graphic raycast target is checked. </summary>
public class NonDrawingGraphic : Graphic
{
    public override void SetMaterialDirty()
    {
        return;
    }

    public override void SetVerticesDirty()
    {
        return;
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        return;
    }
}
