using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;


///<summary> simple event trigger handler for pointer down to a UI element. Just add this to an object and it'll run the event on pointer down. </summary>
public class PointerDownHandler : MonoBehaviour, IPointerDownHandler
{
    public UnityEvent onPointerDown;

    /// <summary>
    /// Fires on press, not on release or click, and receives no event data.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        onPointerDown.Invoke();
    }
}
