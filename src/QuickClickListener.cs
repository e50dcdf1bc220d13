using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/*Invokes a button's onclick if a click is proper (short). This prevents slow clicking on buttons if you want to discourage that behaviour.*/

[RequireComponent(typeof(Button))]
public class QuickClickListener: MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public float minDuration = 0.2f;
    public Button.ButtonClickedEvent trigger;

    private bool withinQuickWindow;

    /// <summary>
    /// Each press restarts the minDuration window.
    /// </summary>
    public void OnPointerDown(PointerEventData data)
    {
        // Stopping here keeps an older timer from closing the new window early.
        StopAllCoroutines();
        StartCoroutine(Timer(minDuration));
    }

    /// <summary>
    /// The release invokes trigger only while the window is still open; slower presses do nothing.
    /// </summary>
    public void OnPointerUp(PointerEventData data)
    {
        if (withinQuickWindow)
        {
            StopAllCoroutines();
            trigger.Invoke();
        }
    }

    IEnumerator Timer(float t)
    {
        withinQuickWindow = true;
        yield return new WaitForSeconds(t);
        withinQuickWindow = false;
    }
}
