/*
 * Draws a square or triangular grid of line segments on a plane at z = depth with Vectrosity
 * lines, and makes it seem endless by snapping its transform under the camera's view point. Init
 * creates the line objects, RefreshGrid fills their local points, colors and widths, Redraw pushes
 * them to the 3D camera, and FollowCamera only moves the transform, so points are never rebuilt
 * while following. RefreshGrid does nothing until Init has created the main line. A theme change
 * recolors the lines and re-snaps the grid.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

public class GridFactory : MonoBehaviour
{
	public float depth = 0f;
	[Range(0f, 360f)] public float rotation = 0f;
	[Header("Grid options")]
	public float lineDrawLength = 1000f;
	public float maxGridSize = 500f;
	public float gridlineSpacing = 15f;
	public int minorGridlinesBetween = 3;

	[Header("line appearance")]
	public float gridlineWidth = 10f;
	public float gridlineMinorWidth = 8f;
	public Material gridlineMaterial;
	public Color gridlineColor = Color.white;
	public Color gridlineMinorColor = Color.white;
	[Tooltip("fades girdlines to invisible at maxDepth")]
	public bool fadeAlphaWithDepth = true;
	[Tooltip("scale girdlines with depth")]
	public bool scaleWidthWithDepth = true;

	[Header("Minor Gridline Rendering")]
	[Tooltip("Forces drawing of two vectorline objects to support two different material")]
	public bool drawMinorGridlinesSeperately = false;
	[Tooltip("Optional material for minor gridlines")]
	public Material gridlineMinorMaterial;

	private const float maxDepth = 250f;
	private const float textureScale = 1f;

	public enum GridShape
	{
		Square,
		EquilateralTriangle
	};

	public GridShape gridShape = GridShape.Square;

	private VectorLine line;
	private VectorLine line2;

	/// <summary>
	/// Last snapped cell index along the grid's own axes, in major-cell units (gridlineSpacing *
	/// (minorGridlinesBetween + 1)); FollowCamera compares against these so it redraws only when
	/// the cell changes.
	/// </summary>
	private int xOffset = 0;
	private int yOffset = 0;

	void Awake()
	{
		Init();
	}

	void OnEnable()
	{
		// Rebuilds the lines when they are missing, such as after OnDisable has run Remove; on
		// first enable Awake has already run Init and Start builds the grid.
		if (line == null) { Init(); RefreshGrid(); Redraw(); }
		if (ChallengeManager.instance)
			ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted += FollowCamera;
		ThemeManager.Event_ThemeManager_ThemeChanged += OnThemeChange;
	}

	void Start()
	{
		RefreshGrid();
		Redraw();
	}

	void OnDisable()
	{ 
		if (ChallengeManager.instance)
			ChallengeManager.instance.Event_ChallengeManager_PlayerRestarted -= FollowCamera;
		ThemeManager.Event_ThemeManager_ThemeChanged -= OnThemeChange;
		
		Remove();
	}

	void Init()
	{
		VectorLine.SetCamera3D(Camera.main);

		// Discrete lines treat each pair of points as one segment, so RefreshGrid adds two points
		// per gridline and one color and width per pair; the width 10 is replaced by SetWidths.
		line = new VectorLine(gameObject.name + " - VectorLine", new List<Vector3>(), gridlineMaterial.mainTexture, 10f, LineType.Discrete);
		line.material = gridlineMaterial;
		line.layer = 0;
		line.textureScale = textureScale;
		line.continuousTexture = false;

		// line2 exists only when this flag is set at Init time, and RefreshGrid sends minor lines
		// to it under the same flag.
		if (drawMinorGridlinesSeperately) {
			line2 = new VectorLine(gameObject.name + " minor - VectorLine", new List<Vector3>(), gridlineMinorMaterial.mainTexture, 10f, LineType.Discrete);
			line2.material = gridlineMinorMaterial;
			line2.layer = 0;
			line2.textureScale = textureScale;
			line2.continuousTexture = false;
		}
	}

	void OnThemeChange()
	{
		RefreshGrid(colorsOnly: true);
		FollowCamera();
	}

	// rebuilds grid entirely
	public void RefreshGrid(bool colorsOnly = false)
	{
		if (line == null)
			return;

		line.points3.Clear();
		if (line2 != null) line2.points3.Clear();

		xOffset = 0;
		yOffset = 0;
		// Resets to the origin because points are built in local space and FollowCamera later
		// moves only this transform.
		transform.position = new Vector3(0, 0, depth);
		transform.rotation = Quaternion.Euler(0, 0, rotation);

		line.drawTransform = this.transform;
		if (drawMinorGridlinesSeperately)
		{
		line2.drawTransform = this.transform;}

		float cameraDistance = Mathf.Abs(Camera.main.transform.position.z);

		// Example: depth 100 and camera distance 50 give 1 / ((25 + 50) / 50) = 0.67, so lines get
		// thinner as depth grows.
		float scaleWidth = scaleWidthWithDepth ? 1f / ((depth * 0.25f + cameraDistance) / cameraDistance) : 1f;

		var theme = ThemeManager.instance.GetCurrentTheme();
		Color gridlineColor = this.gridlineColor * theme.grid;
		Color gridlineMinorColor = this.gridlineMinorColor * theme.grid;
		if (fadeAlphaWithDepth)
		{
			// Roughly an exponential falloff: depth 250 gives 1 / 2.71^0.6 ≈ 0.55. Negative depth
			// is clamped to 0, so alpha is never raised.
			float depthAlpha = 1f / Mathf.Pow(Mathf.Pow(2.71f, Mathf.Clamp(depth, 0, float.MaxValue) * 0.0012f), 2);
			gridlineColor.a *= depthAlpha;
			gridlineMinorColor.a *= depthAlpha;
		}

		List<Color32> majorColors = new List<Color32>();
		List<float> majorWidths = new List<float>();
		List<Color32> minorColors = new List<Color32>();
		List<float> minorWidths = new List<float>();

		// Make Lines
		int directionCount = 0;
		switch (gridShape)
		{
			case GridShape.Square:
				directionCount = 2;
				break;
			case GridShape.EquilateralTriangle:
				directionCount = 3;
				break;
		}

		var lineDrawLengthHalf = lineDrawLength / 2f;
		// Example: 500 / 15 = 33.3, halved to 16.7 and rounded to 17, so i runs from -17 to 17,
		// giving 35 lines per direction.
		int gridCount = Mathf.RoundToInt((maxGridSize / gridlineSpacing) / 2);
		for (int direction = 0; direction < directionCount; direction++)
		{
			for (int i = -gridCount; i <= gridCount; i++)
			{
				// With 3 minor lines, every 4th index is major. C# % keeps the sign for negative
				// i, but the remainder is still 0 for -4, 0 and 4.
				var isMajor = i % (minorGridlinesBetween + 1) == 0;
				VectorLine targetLine = line;
				List<Color32> colorDestList = majorColors;
				List<float> widthDestList = majorWidths;
				// Without separate drawing, minor lines stay in the main line and differ only by
				// their per-segment color and width.
				if (drawMinorGridlinesSeperately && !isMajor)
				{
					targetLine = line2;
					colorDestList = minorColors;
					widthDestList = minorWidths;
				}

				switch (gridShape)
				{
					case GridShape.Square:
						switch (direction)
						{
							case 0:
								targetLine.points3.Add(new Vector3(i * gridlineSpacing, lineDrawLengthHalf, 0));
								targetLine.points3.Add(new Vector3(i * gridlineSpacing, -lineDrawLengthHalf, 0));
								break;
							case 1:
								targetLine.points3.Add(new Vector3(lineDrawLengthHalf, i * gridlineSpacing, 0));
								targetLine.points3.Add(new Vector3(-lineDrawLengthHalf, i * gridlineSpacing, 0));
								break;
						}
						break;
					case GridShape.EquilateralTriangle:
						// The triangle grid is three families of parallel lines rotated by 0, 60
						// and 120 degrees.
						Quaternion directionRot = Quaternion.Euler(0, 0, 60 * direction);
						targetLine.points3.Add(directionRot * new Vector3(i * gridlineSpacing, lineDrawLengthHalf, 0));
						targetLine.points3.Add(directionRot * new Vector3(i * gridlineSpacing, -lineDrawLengthHalf, 0));
						break;
				}

				// Color
				colorDestList.Add(isMajor ? gridlineColor : gridlineMinorColor);

				// Width
				widthDestList.Add((isMajor ? gridlineWidth : gridlineMinorWidth) * scaleWidth);
			}
		}

		// Colors line up one-to-one with segments in the order they were added; colorsOnly keeps
		// the current widths.
		line.SetColors(majorColors);
		if (!colorsOnly)
			line.SetWidths(majorWidths);

		if (drawMinorGridlinesSeperately) {
			line2.SetColors(minorColors);
			if (!colorsOnly)
				line2.SetWidths(minorWidths);
		}
	}

	//Reposition the grid (this is called a LOT[1 call per frame], so the code here should be really efficient!)
	void Update()
	{
		if (line == null)
			return;

		// don't check position every frame since this event shouldn't happen too often
		if (Time.frameCount % 20 == 0)
			FollowCamera();
	}

	void FollowCamera()
	{
		Plane surfacePlane = new Plane(Vector3.back, new Vector3(0, 0, depth));
		Ray lookRay = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
		float distanceToPlane = 0;
		// No hit when the view ray is parallel to the grid plane or points away from it; the grid
		// then stays where it is.
		if (!surfacePlane.Raycast(lookRay, out distanceToPlane))
			return;

		Vector2 targetPoint = lookRay.GetPoint(distanceToPlane);
		// Converting to Vector2 drops z. The inverse rotation expresses the hit point along the
		// grid's rotated axes.
		targetPoint = Quaternion.Inverse(this.transform.rotation) * targetPoint;

		int newX = 0;
		int newY = 0;
		bool didChange = false;
		switch (gridShape)
		{
			case GridShape.Square:
				// square grid
				newX = Mathf.RoundToInt(targetPoint.x / (gridlineSpacing * (minorGridlinesBetween + 1)));  //Round to nearest grid 'snap'
				newY = Mathf.RoundToInt(targetPoint.y / (gridlineSpacing * (minorGridlinesBetween + 1)));
				if (xOffset != newX || yOffset != newY)
					didChange = true;
				break;
			case GridShape.EquilateralTriangle:
				// triangular grid
				float fx = targetPoint.x / (gridlineSpacing * (minorGridlinesBetween + 1));
				float fy = targetPoint.y / (Mathf.Tan(Mathf.Deg2Rad * 30) * (gridlineSpacing * (minorGridlinesBetween + 1))); // trig is hard
				newX = Mathf.RoundToInt(fx);
				newY = Mathf.RoundToInt(fy);
				// Keeps the sum newX + newY even, moving newY one step toward fy. Example: fx 1.2
				// and fy 0.4 give (1, 0), an odd sum, so newY becomes 1.
				if ((newX + newY) % 2 != 0)
				{
					if (fy - newY > 0)
						newY += 1;
					else
						newY -= 1;
				}
				if (xOffset != newX || yOffset != newY)
					didChange = true;
				break;
		}

		if (didChange)
		{
			xOffset = newX;
			yOffset = newY;

			Vector3 reposition = Vector3.zero;
			switch (gridShape)
			{
				case GridShape.Square:
					// Moving by whole major cells keeps the drawn pattern identical, so only the
					// transform changes.
					reposition = new Vector3(xOffset * gridlineSpacing * (minorGridlinesBetween + 1), yOffset * gridlineSpacing * (minorGridlinesBetween + 1), 0f);
					break;
				case GridShape.EquilateralTriangle:
					reposition = new Vector3(xOffset * gridlineSpacing * (minorGridlinesBetween + 1), yOffset * (Mathf.Tan(Mathf.Deg2Rad * 30) * (gridlineSpacing * (minorGridlinesBetween + 1))), 0f);
					break;
			}
			// Rotates back to world axes and keeps z at depth.
			reposition = transform.rotation * reposition;
			transform.position = new Vector3(reposition.x, reposition.y, depth);

			Redraw();
		}
	}

	void Redraw()
	{
		if (line != null)
			line.Draw3D();
		if (line2 != null)
			line2.Draw3D();
	}

	void Remove()
	{
		if (line != null)
			VectorLine.Destroy(ref line);
		if (line2 != null)
			VectorLine.Destroy(ref line2);
	}
}
