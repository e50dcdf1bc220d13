using System.Collections;
using UnityEngine;

/// <summary>
/// Freezes the player's racer and the racing UI input. Nothing in this class turns them back on.
/// </summary>
public class DisablePlayer : MonoBehaviour {

    public bool disableOnEnable;
    public bool disableOnLevelLoad = true;
    public bool disableThrusters = true;
    public bool forceOverlaysToDraw;

    private void Awake() {
        // Subscribes only while the level is still loading, so if this is created after loading,
        // disableOnLevelLoad has no effect.
        if (disableOnLevelLoad && LevelManager.instance.levelState == LevelManager.LevelState.Loading) {
            LevelManager.instance.Event_LevelManager_LoadComplete += OnLoadComplete;
        }
    }

    private void OnEnable() {
        if (disableOnEnable) {
            Disable();
        }
    }

    private void OnLoadComplete() {
        LevelManager.instance.Event_LevelManager_LoadComplete -= OnLoadComplete;
        // Disabling waits for the challenge to go active, not just for loading. Each handler
        // unsubscribes itself, so each runs once.
        ChallengeManager.instance.Event_ChallengeManager_ChallengeActive += Begin;
    }

    private void Begin() {
        ChallengeManager.instance.Event_ChallengeManager_ChallengeActive -= Begin;
        Disable();
    }

    /// <summary>
    /// Public so that relay and send triggers can reach it with SendMessage("Trigger").
    /// </summary>
    public void Trigger() {
        Disable();
    }

    private void Disable() {
        StartCoroutine(DisablePlayerCo());
    }

    private IEnumerator DisablePlayerCo() {
        var racer = GameManager.instance.player.GetComponent<Racer>();
        var playerInput = racer.GetComponent<InputHandler>();
        var racingUI = CUL.UI.UINavigationController.Instance.CachedUIViews["RacingUI"].GetComponent<RacingUIController>();
        
        playerInput.SetIgnoreInput(true);
        playerInput.SetInputState(disableThrusters, disableThrusters);

        // velocity might not be zero due to player-controlling-racer ordering
        // since player only runs in another OnEnable after touching every other OnEnable
        // but racer can cause forces to the player still
        racer.force = 0f;
        racer.forceWallThrust = 0f;
        racingUI.SetIgnoreInput(true);

        // wait for a frame before zeroing velocity - this is so other OnEnable functions can run their updates first and it doesn't have any leftover forces attached to it (looking at you gravity wells)
        yield return null;

        racer.GetComponent<Rigidbody2D>().velocity = Vector2.zero;

        if (forceOverlaysToDraw) {
            racingUI.turnButtonLeft.visual.GetComponent<CanvasGroup>().alpha = 1f;
            racingUI.turnButtonRight.visual.GetComponent<CanvasGroup>().alpha = 1f;
        }
    }
}
