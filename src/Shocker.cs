using UnityEngine;

/// <summary>
/// Electric hazard that flickers colour, alpha and scale at random each frame.
/// </summary>
public class Shocker : MonoBehaviour 
{
    #region Variables
	private Color col1				= new Color(0.6f, 0.6f, 1f, 0.5f);
	private Color col2				= Color.white;
	#endregion


	#region Components
	private MeshRenderer rend;
	private Material m;
	#endregion


	private Vector3 origScale;


	#region Functions
	void Start () 
	{
		rend						= GetComponent<MeshRenderer>();
		m 							= rend.material;

		origScale					= transform.localScale;
	}
	
	void Update () 
	{
		// Range -9..2 clamped to 0..1 keeps f at zero about 9 frames in 11, so bright flashes are
		// brief.
		float f 					= Mathf.Clamp01(Random.Range(-9f, 2f));
		Color c 					= Color.Lerp(col1, col2, f);

		c.a 						*= Random.Range(0.25f, 1f);

		m.color 					= c;

		transform.localScale 		= origScale * (1f + f * 0.075f);
	}
    #endregion
}
