using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

/// <summary>
/// Draws every link as one Vectrosity line: segments between nearby challenge nodes, and from each
/// file node to its parent challenge. Segments fade in once both ends are ready to render.
/// </summary>
public class FancyLines : MonoBehaviour
{
    private VectorLine line;
    public Material mat;

    private List<Color32> cols = new List<Color32>();
    private List<ChallengeControl> controls = new List<ChallengeControl>();
    private List<MiscControl> miscControls = new List<MiscControl>();

    public float maxDist = 300f;

    // fade in
    public float fadeInTime = 5f;
    public AnimationCurve fadeIn;
    /// <summary>
    /// Set on enable because OnDisable empties the line. The first LateUpdate after re-enabling
    /// then redraws even if no segment changed.
    /// </summary>
    private bool forceRebuild;

    private List<LineSegment> segments = new List<LineSegment>();

    void Awake() 
    {
        VectorLine.SetCamera3D(RenderRigManager.instance.GetUICamera().GetComponent<Camera>());

        // Discrete type means each pair of points is a separate segment. That is why each segment
        // adds two points and one colour.
        line = new VectorLine(gameObject.name + " - VectorLine", new List<Vector3>(), mat.mainTexture, 4f, LineType.Discrete);
        line.material = mat;
        line.drawTransform = transform;
    }

    void Start()
    {
        StartCoroutine(FindChallengeControls());
    }

    IEnumerator FindChallengeControls()
	{
        // need this to ensure all ChallengeControls are initialized
        yield return null;

        // find all children challenge controls
        controls.AddRange(transform.parent.GetComponentsInChildren<ChallengeControl>());

        // find all misc controls
        miscControls.AddRange(transform.parent.GetComponentsInChildren<MiscControl>());

        // build segments if enabled
        if(enabled)
            BuildLineSegments();
    }

    void OnEnable()
	{
        VectorLine.SetCamera3D(RenderRigManager.instance.GetUICamera().GetComponent<Camera>());
        // first frame after toggling on, force stuff to redraw
        forceRebuild = true;
    }

    void OnDisable()
	{
        ClearLine();
    }

    private void LateUpdate()
	{
        // exit if no line segments
        if (segments.Count == 0)
            return;

        // update segments
        bool refresh = UpdateLineSegments();

        // rebuild + draw
        if (refresh || forceRebuild)
		{
            // update the line with new position data
            RebuildLine();
            DrawLine();

            // only do once
            forceRebuild = false;
        }
    }

    void BuildLineSegments()
	{
        // precalc some stuff
        float maxDistSqr = Mathf.Pow(maxDist, 2);
        // 1000 squared is 1,000,000, against 90,000 for the default maxDist of 300.
        float maxPossibleDistSqr = Mathf.Pow(1000, 2);

        // attempt to make every link possible; only add required links for new stuff
        segments.Clear();
        // Visits each unordered pair once: i < j, so no self-links and no duplicates.
        for (int i = 0; i < controls.Count - 1; i++)
		{
            for (int j = i + 1; j < controls.Count; j++)
			{
                // localposition for world space stuff
                Vector2 delta = controls[i].transform.localPosition - controls[j].transform.localPosition;
                // Squared lengths avoid a square root. The cast to Vector2 drops z, so only x/y
                // distance counts.
                if (delta.sqrMagnitude < maxDistSqr)
				{
                    segments.Add(new LineSegment(gameObject, controls[i], controls[j]));
                }
                else if (delta.sqrMagnitude > maxPossibleDistSqr)
				{
                    // Skips a control more than 1000 units away; the controls are in hierarchy
                    // order, not by distance, so later ones are still checked.
                    continue;
                }
            }
		}

        // misc controls
        foreach(MiscControl misc in miscControls)
		{
            // A parentChallenge of -1 means no link. An ID that matches no challenge is skipped
            // too.
            if (misc.controlType == MiscControl.ControlType.FileNode && misc.parentChallenge > -1)
			{
                ChallengeControl attachChallenge = controls.Find(x => x.challengeID == misc.parentChallenge);
                if(attachChallenge)
				{
                    segments.Add(new LineSegment(gameObject, misc, attachChallenge));
                }
            }
        }
    }

    bool UpdateLineSegments()
	{
        // return true if ANY of the segments want to refresh the whole line.
        bool refreshLine = false;
        foreach (LineSegment seg in segments)
        {
            // No early exit: every segment must run Update each frame, because that is where
            // fade-ins start.
            if (seg.Update())
                refreshLine = true;

        }
        return refreshLine;
    }

    void RebuildLine()
	{
        // get rid of points inside the line; will be full redraw each time it's refreshed, but dirt cheap still :)
        ClearLine();

        // add new points
        foreach (LineSegment seg in segments)
            seg.Draw(line, cols);

        // add colors
        line.SetColors(cols);
    }

    void ClearLine()
	{
        // Points and colours are cleared together so they stay one colour per segment.
        line.points3.Clear();
        cols.Clear();
    }

    void DrawLine()
	{
        line.Draw3DAuto();
    }

    /// <summary>
    /// Stays inactive and draws nothing until both ends report fancyRenderReady. From then on it
    /// stays active.
    /// </summary>
    class LineSegment
    {
        public bool active;

        private IFancyLine f1, f2;
        private Vector3 pos1, pos2;
        private float alpha;
        private AnimationCurve fadeIn;
        private GameObject parent;
        private int tweenID = -1;
        private float fadeInTime = 5f;

        public LineSegment(GameObject parent, IFancyLine c1, IFancyLine c2)
        {
            this.parent = parent;
            this.f1 = c1;
            this.f2 = c2;
            GetPositions();
            
            // The GameObject passed in must carry a FancyLines, since fade settings are read from
            // it.
            var fancy = parent.GetComponent<FancyLines>();
            fadeIn = fancy.fadeIn;
            fadeInTime = fancy.fadeInTime;
        }

        public bool Update()
        {
            bool changed = false;
            if(!active && f1.fancyRenderReady && f2.fancyRenderReady)
			{
                FadeIn();
            }

            if (active)
            {
                if (f1.fancyRefreshRequired || f2.fancyRefreshRequired)
                {
                    GetPositions();
                    changed = true;
                }

                // pulse/tween
                if(LeanTween.isTweening(tweenID))
                    changed = true;
            }
            return changed;
        }

        void FadeIn()
		{
            GetPositions();
            active = true;
            // Tween is owned by the parent object. v runs 0 to 1 over fadeInTime, and the curve
            // maps it to alpha.
            tweenID = LeanTween.value(parent, 0, 1, fadeInTime).setOnUpdate((float v) =>
            {
                alpha = fadeIn.Evaluate(v);
            }).id;
        }
        void GetPositions()
		{
            // get render position
            pos1 = f1.fancyRenderPos;
            pos2 = f2.fancyRenderPos;
        }
        public void Draw(VectorLine line, List<Color32> cols)
        {
            if (!active)
                return;

            line.points3.Add(pos1);
            line.points3.Add(pos2);
            // Alpha 0.5 gives (byte)127.5 = 127.
            cols.Add(new Color32(255, 255, 255, (byte)(alpha * 255)));
        }
    }
}
