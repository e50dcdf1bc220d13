/*
 * Marks a trigger area that retints the scene while the player is inside it. On entry it plays a
 * sound, remembers the current theme, flashes to targetFlash for 0.05 s, then blends to target
 * over transTimeIn. On exit it flashes targetDark and blends back to the remembered theme over
 * transTimeOut.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnmanagedSpace : MonoBehaviour 
{
	public ThemeDefinition target;
	public ThemeDefinition targetFlash;
	public ThemeDefinition targetDark;
	ThemeDefinition themeOnEnter;

	[DarkTonic.MasterAudio.SoundGroup]
	public string intoSound;
	[DarkTonic.MasterAudio.SoundGroup]
	public string exitSound;

	
	public float transTimeIn	= 1f;
	public float transTimeOut 	= 1f;


	#region External
    public void OnTriggerEnter2D(Collider2D other)
    {
    	if (other.gameObject == GameManager.instance.player) 
    	{
    		// Stopping running coroutines first means a quick enter-then-exit cancels the other
    		// sequence's pending second blend.
    		StopAllCoroutines();
    		StartCoroutine(OnPlayerEnter());
    	}
    }
    
    public void OnTriggerExit2D(Collider2D other)
    {
    	if (other.gameObject == GameManager.instance.player) 
    	{
    		StopAllCoroutines();
    		StartCoroutine(OnPlayerExit());
    	}
    }


    IEnumerator OnPlayerEnter()
  	{
  		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(intoSound);

  		// This is captured on each entry, so the exit returns to whatever theme was active at that
  		// moment.
  		themeOnEnter 			= ThemeManager.instance.GetCurrentTheme();
  		ThemeManager.instance.LerpToTheme(targetFlash, 0.05f);
  		yield return new WaitForSeconds(0.05f);
  		ThemeManager.instance.LerpToTheme(target, transTimeIn);
  	}

  	IEnumerator OnPlayerExit()
  	{
  		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(exitSound);

  		ThemeManager.instance.LerpToTheme(targetDark, 0.05f);
  		yield return new WaitForSeconds(0.05f);
  		ThemeManager.instance.LerpToTheme(themeOnEnter, transTimeOut);
  	}
    #endregion
}
