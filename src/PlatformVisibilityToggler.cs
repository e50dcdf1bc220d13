/*
 * In Awake, hides this GameObject when the current platform's flag is off. In the editor only the
 * editor flag is checked. Players on any other platform are left alone.
 */
using UnityEngine;

public class PlatformVisibilityToggler : MonoBehaviour
{
	public enum Behaviour {SetActive, Delete }
	
	[Header("Visility behaviour...")]
	public Behaviour behaviour;

	[Header("Enabled in...")]
	public bool editor = true;
	public bool mac = true;
	public bool windows = true;
	public bool iOS = true;
	public bool android = true;

	void Awake()
	{
		if (Application.isEditor) {
			if (!editor) Hide();
		}
		else {
			switch (Application.platform)
			{
				case RuntimePlatform.OSXPlayer:
					if (!mac) Hide();
					break;
				case RuntimePlatform.WindowsPlayer:
					if (!windows) Hide();
					break;
				case RuntimePlatform.IPhonePlayer:
					if (!iOS) Hide();
					break;
				case RuntimePlatform.Android:
					if (!android) Hide();
					break;
				// Any platform other than the four listed keeps the object.
				default:
					break;
			}
		}
	}

	private void Hide()
	{
		switch (behaviour)
		{
			case Behaviour.SetActive:
				gameObject.SetActive(false);
				break;
			case Behaviour.Delete:
				// Destroy takes effect at the end of the frame, not immediately.
				Destroy(gameObject);
				break;
		}
	}
}
