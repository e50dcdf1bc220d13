/*
 * Turns pointer press, release, exit and enter on a UI element into left or right input for the
 * player's InputHandler. Which side it drives is chosen once in Awake from control. The overlay's
 * alpha follows isPressed. The InputHandler is fetched on each new level and dropped on unload;
 * without one, presses still update the visual but send nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class TurnButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerEnterHandler {
    public enum Control { Left, Right }
    public GameObject visual;
    CanvasGroup visualCG;
    public Control control;
    /// <summary>
    /// Bound once in Awake, so changing control afterwards does not retarget the button.
    /// </summary>
    Action pressAction;

    InputHandler playerInput;

    bool isPressed;
    
    void Awake() {
        if (control == Control.Left) {
            pressAction = SendLeftPressed;
        } else {
            pressAction = SendRightPressed;
        }

        visualCG = visual.GetComponent<CanvasGroup>();
        UpdateVisual();

        SubscribeEvents();
    }

    void OnDestroy() {
        UnsubscribeEvents();
    }

    void SubscribeEvents() {
        RenderRigManager.Event_RenderRigManager_NewLevel += OnRefreshRacingUI;
        RenderRigManager.Event_RenderRigManager_UnloadingLevel += Reset;
    }

    void UnsubscribeEvents() {
        RenderRigManager.Event_RenderRigManager_NewLevel -= OnRefreshRacingUI;
        RenderRigManager.Event_RenderRigManager_UnloadingLevel -= Reset;
    }

    void OnRefreshRacingUI() {
        playerInput = GameManager.instance.player.GetComponent<InputHandler>();
		OnClick(false);
    }

    void Reset() {
        playerInput = null;
        OnClick(false);
    }

    public void OnClick(bool pressed) {
        // Forwards the state on every call, including repeats, so OnClick(false) on an unpressed
        // button still sends a release.
        isPressed = pressed;

		if (playerInput) {
			pressAction();
		}

		UpdateVisual();
    }

    void UpdateVisual() {
		visualCG.alpha = isPressed ? 1 : 0;
    }

    #region EventHandlers
	public void OnPointerDown(PointerEventData data) {
		OnClick(true);
	}

	public void OnPointerUp(PointerEventData data) {
		OnClick(false);
	}

	/// <summary>
	/// Exit releases a pressed button and enter presses an unpressed one, whether or not a pointer
	/// is held, so moving across the element toggles the input.
	/// </summary>
	public void OnPointerExit(PointerEventData data) {
        if (isPressed) {
		    OnClick(false);
        }
	}

	public void OnPointerEnter(PointerEventData eventData) {
        if (!isPressed) {
            OnClick(true);
        }
	}
    #endregion

    #region ActionCallbacks
    void SendLeftPressed() {
		playerInput.LeftPressed(isPressed);
    }

    void SendRightPressed() {
		playerInput.RightPressed(isPressed);
    }
    #endregion
}
