/*
 * Holds an inspector-chosen shape and surface kind for a track piece; Unity adds the required mesh
 * filter and renderer, and the component runs no behaviour itself.
 */
using UnityEngine;

[RequireComponent (typeof(MeshFilter))]
[RequireComponent (typeof(MeshRenderer))]
public class TrackSegment : MonoBehaviour {
    #region Enums
	public enum SegmentType {StraightEdge, AngledEdge, CornerOutside, CornerOutsideHalf1, CornerOutsideHalf2, CornerInside, CornerInsideHalf1, CornerInsideHalf2, SqrCornerOutside, SqrCornerInside}
	public SegmentType type;

	public enum SurfaceType {Standard, NoThrust, Kill, Bouncy}
	public SurfaceType surfaceType;

	#endregion

	void Awake () {
		
	}
}
