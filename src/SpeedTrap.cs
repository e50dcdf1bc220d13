/*
 * Runs a timed gate. A collider entering through the lower half arms it, and a marker then climbs
 * from the bottom edge toward the top on each physics step. Leaving the trigger before the marker
 * reaches the top counts as success and tints the backing green. If the marker reaches the top
 * first, the backing turns red. Both outcomes return to the idle state through Reset.
 */
using UnityEngine;

public class SpeedTrap : MonoBehaviour
{
    #region Components
	private GameObject start;
	private GameObject end;
	private GameObject delta;
	private GameObject backing;

	private LineRenderer startLr;
	private LineRenderer endLr;
	private LineRenderer deltaLr;
	private Rigidbody2D deltaRbody;
    #endregion


    #region Variables
	public float 	targetSpeed 					= 30f;

	private bool 	active;
	private float	progress;

	private Color 	activeCol 						= new Color(1f, 1f, 0f, 1f);
	private Color 	inactiveCol 					= new Color(1f, 1f, 0f, 0.3f);
	private Color 	successCol 						= new Color(0f, 1f, 0f, 0.1f);
	private Color 	failCol							= new Color(1f, 0f, 0f, 0.1f);
    #endregion


    #region Functions
    private void Awake()
	{
		// Children named Start, End, Delta and Backing are required; if one is missing, Find
		// returns null and this line throws.
		start 										= transform.Find("Start").gameObject;
		end 										= transform.Find("End").gameObject;
		delta 										= transform.Find("Delta").gameObject;
		backing 									= transform.Find("Backing").gameObject;

		startLr 									= start.GetComponent<LineRenderer>();
		endLr 										= end.GetComponent<LineRenderer>();
		deltaLr 									= delta.GetComponent<LineRenderer>();
		deltaRbody 									= delta.GetComponent<Rigidbody2D>();

		Reset();
	}

	private void Reset()
	{
		active 										= false;
		progress 									= 0f;

		// In the idle look the start line is lit and the end line is dim; Activate swaps these.
		startLr.SetColors(activeCol, activeCol);
		endLr.SetColors(inactiveCol, inactiveCol);

		// Local y -0.5 is the bottom edge, and UpdateDelta places the marker at progress - 0.5, so
		// progress 0..1 spans bottom to top.
		delta.transform.localPosition 				= new Vector2(0f, -0.5f);
		UpdateDelta();
		deltaLr.enabled 							= false;
	}

	private void Activate()
	{
		// Reset first puts the marker back at the bottom with zero progress. The backing keeps the
		// last outcome colour until it is overwritten below.
		Reset();

		deltaLr.enabled 							= true;

		startLr.SetColors(inactiveCol, inactiveCol);
		endLr.SetColors(activeCol, activeCol);
		backing.GetComponent<MeshRenderer>().material.color 	= Color.white.OverrideAlpha(0.05f);

		active 										= 	true;
	}

	private void Completed()
	{
		backing.GetComponent<MeshRenderer>().material.color 	= successCol;
		Reset();
	}

	private void Fail()
	{
		backing.GetComponent<MeshRenderer>().material.color 	= failCol;
		Reset();
	}


	void FixedUpdate () 
	{
		if (active) 
		{
			// Inside FixedUpdate, Time.deltaTime is the fixed step. Dividing by scale.y makes
			// targetSpeed a rate along the trap's height. For example, with speed 30, height 10
			// and a 0.02 s step, progress gains 0.06 per step and reaches 1 after 17 steps, about
			// 0.34 s.
			progress 			+= targetSpeed * Time.deltaTime / transform.localScale.y;
			UpdateDelta();

			if (progress >= 1f) 
			{
				progress 		= 1f;
				Fail();
			}
		}
	}


	void UpdateDelta()
	{
		Vector3 pos 			= new Vector3(0f, progress - 0.5f, 0f);
		deltaRbody.MovePosition(transform.TransformPoint(pos));
	}


	public void OnTriggerEnter2D(Collider2D other)
	{
		// Entries whose position is above the local midline are ignored, so only crossing from the
		// bottom arms the trap; a re-entry while armed does not restart it.
		if (transform.InverseTransformPoint(other.transform.position).y > 0f) return;

		if (!active) 
		{
			Activate();
		}
	}

	public void OnTriggerExit2D(Collider2D other)
	{
		// Any collider leaving while the trap is armed counts as a completion.
		if (active) 
		{
			Completed();
		}
	}
	#endregion
}
