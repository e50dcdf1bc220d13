using UnityEngine;

public class DisableRenderFXToggleButton : MonoBehaviour
{
    ToggleButton toggleButton;

    public void Awake()
    {
        // Subscribed to a static event for the button's lifetime; removed in OnDestroy.
        PlayerData.Event_PlayerData_SettingsChanged += OnSettingsChanged;
        toggleButton = GetComponent<ToggleButton>();
    }

    private void OnDestroy()
    {
        PlayerData.Event_PlayerData_SettingsChanged -= OnSettingsChanged;
    }

    public void Start()
    {
        RefreshToggleButton();
    }
    // Toggle via user action.
    public void Toggle()
    {
        // Inverts the stored setting; the render rig is refreshed explicitly since only the toggle
        // visuals react to the event.
        PlayerData.instance.SetDisableRenderFX(!PlayerData.instance.GetSettings().disableRenderFX);
        RenderRigManager.instance.RefreshRenderConfig();
    }
    // Callback when player data settings is changed.
    private void OnSettingsChanged()
    {
        RefreshToggleButton();
    }

    // Update the toggle visuals.
    private void RefreshToggleButton()
    {
        PlayerData.Settings setting = PlayerData.instance.GetSettings();
        // The toggle shows "on" when effects are enabled, i.e. the inverse of disableRenderFX.
        toggleButton.SetToggle(!setting.disableRenderFX);
    }
}
