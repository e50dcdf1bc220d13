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
			// Named by the time of the capture, so a later capture never overwrites an earlier one.
			string filename = "Screenshot" + System.DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".png";
			Debug.Log("saving: "+ filename);
			Application.CaptureScreenshot(filename, superSample);
		}
	}
}
