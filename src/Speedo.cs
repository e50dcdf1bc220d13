/*
 * Shows the player's speed as an integer each frame, with the colour shading from white toward
 * yellow between speeds 20 and 60. On unload the text is cleared and the body reference is
 * dropped.
 */
using UnityEngine;
using UnityEngine.UI;

public class Speedo : MonoBehaviour {
    Text text;
    Rigidbody2D racerRbody;
    float currentSpeed;

    const float speedColLerpMin = 20.0f;
    const float speedColLerpMax = 60.0f;

	void Awake() {
        text = GetComponent<Text>();

        Reset();
        SubscribeEvents();
	}

    void OnDestroy() {
		UnsubscribeEvents();
    }
	
	void SubscribeEvents() {
		RenderRigManager.Event_RenderRigManager_NewLevel += OnNewLevel;
		RenderRigManager.Event_RenderRigManager_UnloadingLevel += Reset;
	}
	
	void UnsubscribeEvents() {
		RenderRigManager.Event_RenderRigManager_NewLevel -= OnNewLevel;
		RenderRigManager.Event_RenderRigManager_UnloadingLevel -= Reset;
	}

    void OnNewLevel() {
        racerRbody = GameManager.instance.player.GetComponent<Rigidbody2D>();
        UpdateText();
    }

    /// <summary>
    /// Also serves as the unload handler. With a null body, UpdateText returns early and the text
    /// stays empty.
    /// </summary>
    void Reset() {
        text.text = string.Empty;
        racerRbody = null;
    }

    void Update() {
        UpdateText();
    }

    void UpdateText() {
        if (racerRbody == null) {
            return;
        }

        // The int cast truncates, so 37.9 shows "37". InverseLerp clamps: 40 gives 0.5, a half-way
        // mix, while anything up to 20 stays white and anything from 60 up is fully yellow.
        currentSpeed = racerRbody.velocity.magnitude;
        text.text = ((int)currentSpeed).ToString();
        text.color = Color.Lerp(Color.white, Color.yellow, Mathf.InverseLerp(speedColLerpMin, speedColLerpMax, currentSpeed));
    }
}
