/*
 * Flickers its material each frame by randomly blending a translucent blue toward white, jittering
 * alpha and swelling its scale slightly on flashes.
 */
using UnityEngine;

public class Shocker : MonoBehaviour 
{
    #region Variables
	private Color baseColour		= new Color(0.6f, 0.6f, 1f, 0.5f);
	private Color flashColour		= Color.white;
	#endregion


	#region Components
	private MeshRenderer rend;
	private Material material;
	#endregion


	private Vector3 origScale;


	#region Functions
	void Start () 
	{
		rend						= GetComponent<MeshRenderer>();
		// Reading rend.material gives this renderer its own material instance, so colour writes
		// don't reach other objects sharing the material.
		material 					= rend.material;

		origScale					= transform.localScale;
	}
	
	void Update () 
	{
		// Range -9..2 clamped to 0..1 keeps flash at zero about 9 frames in 11, so bright flashes are
		// brief.
		float flash 				= Mathf.Clamp01(Random.Range(-9f, 2f));
		Color c 					= Color.Lerp(baseColour, flashColour, flash);

		// Alpha keeps a random quarter-to-all of its blended value, so the 0.5 base can drop to
		// 0.125.
		c.a 						*= Random.Range(0.25f, 1f);

		material.color 				= c;

		// At full flash the scale grows 7.5% over the scale captured in Start.
		transform.localScale 		= origScale * (1f + flash * 0.075f);
	}
    #endregion
}
