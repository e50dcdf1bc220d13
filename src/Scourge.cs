/*
 * Pins an obstacle to its spawn point. Each frame it measures how far physics pushed it and loses
 * health for that push, capped per frame. It then snaps back, tints red while pushed, and shrinks
 * its visual to match its health. It destroys itself once health drops below the floor.
 */
using UnityEngine;

public class Scourge : MonoBehaviour 
{
    #region Variables
    [Range(0.25f, 10f)]
    public float 	startHealth		= 1f;

	private float 	health;
	/// <summary>
	/// This is the destroy threshold. It is also reused as the per-frame fraction by which the
	/// colour fades back toward white.
	/// </summary>
	private const float minHealth 	= 0.2f;
	#endregion


	#region Components
	private Rigidbody2D rbody;
	private Vector2 originalPos;

	Transform visual;
				
    #endregion


    #region Functions
    void Start()
    {
		rbody 						= GetComponent<Rigidbody2D>();
		originalPos 				= transform.position;
		visual 						= transform.Find("Visual");
		health 						= 1f;
		// startHealth only sizes the root transform; health itself always starts at 1 and scales
		// the child named Visual.
		transform.localScale 		=  new Vector3(startHealth, startHealth, 1f);
		GetComponent<CircleCollider2D>().radius 		= 0.5f;
    }

	void Update ()
	{
		Vector2 move 				= originalPos - (Vector2)transform.position; 
		float pushDistance 			= move.magnitude;
		
		// Each frame loses at most 0.15, so a 0.4 push still costs 0.15, and health 1 needs six
		// pushed frames to fall below 0.2 (1 - 6 × 0.15 = 0.1).
		health 						-= Mathf.Min(pushDistance, 0.15f);

		transform.position			= originalPos;
		rbody.velocity				= Vector2.zero;


		Color col 					= visual.GetComponent<MeshRenderer>().material.color;
		col 						= Color.Lerp(col, Color.white, minHealth);

		if (pushDistance > 0f) 
		{
			// Any push starts the red weight at 0.5, so a 0.05 push gives Lerp(white, red, 0.55),
			// and pushes of 0.5 or more give full red.
			col 					= Color.Lerp(Color.white, Color.red, pushDistance + 0.5f);
		}

		visual.GetComponent<MeshRenderer>().material.color 	= col;

		visual.localScale			=  new Vector3(health, health, 1f);

		if (health < minHealth) 
		{
			Destroy(gameObject);
		}
	}
    #endregion
}
