/*
 * Draws a Vectrosity 3D line through the points: Awake shifts them once by the offset, enabling
 * builds the line and disabling destroys it.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

public class VectLineRenderer : MonoBehaviour {
    public List<Vector3> points;
    public Material material;
    public bool worldSpace;
    [HideInInspector]
    public VectorLine line;
    public float width = 1;
    [Tooltip("An offset applied to each point.")]
    public Vector3 offset = Vector3.zero;

    public void Awake() {
	OffsetPoints();
    }

    /// <summary>
    /// Points are changed in place, so each call adds the offset again.
    /// </summary>
    void OffsetPoints() {
	if (offset != Vector3.zero) {
	    for (int i = 0; i < points.Count; i++) {
		points[i] = points[i] + offset;
	    }
	}
    }

    void OnEnable() {
	RefreshLine();
    }

    void OnDisable() {
	ClearLine();
    }

    public void RefreshLine() {
	// A line needs two points; with fewer, no line is built.
	if (points.Count < 2) {
	    return;
	}
	if (RenderRigManager.instance == null) {
	    return;
	}

	VectorLine.SetCamera3D(Camera.main);
	line = new VectorLine("VectLineRenderer", points, material.mainTexture, width, LineType.Continuous, Joins.Weld);
	line.material = material;
	// Otherwise the points are treated as local to this object's transform.
	if (!worldSpace) {
	    line.drawTransform = transform;
	}
	line.layer = 0;
	// Static objects draw once; others redraw automatically every frame.
	if (gameObject.isStatic) {
	    line.Draw3D();
	} else {
	    line.Draw3DAuto();
	}
    }

    public void ClearLine() {
	VectorLine.Destroy(ref line);
    }

}
