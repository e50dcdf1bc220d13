using UnityEngine;

public class CaptureScreenshot : MonoBehaviour 
{
	/// <summary>
	/// Each screen pixel becomes superSample by superSample pixels in the saved image, so 4 gives
	/// sixteen times the pixel count.
	/// </summary>
	public int superSample = 4;

	void Update () 
	{
		if(Input.GetKeyDown(KeyCode.F2))
		{
			// Names are random, so a later capture can overwrite an earlier file with the same
			// four digits.
			int i = Random.Range(0, 9999);
			string filename = "Screenshot" + i.ToString("0000") + ".png";
			Debug.Log("saving: "+ filename);
			Application.CaptureScreenshot(filename, superSample);
		}
	}
}
