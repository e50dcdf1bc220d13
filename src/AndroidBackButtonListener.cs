using UnityEngine;
using UnityEngine.UI;

// Listens for back button on Android devices and triggers button.
public class AndroidBackButtonListener : MonoBehaviour
{
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CallButtonOnClick();
        }
    }

    void CallButtonOnClick()
    {
        Button button = GetComponent<Button>();
        // Throws if this object has no Button; a non-interactable button ignores the back key.
        if (button.IsInteractable())
        {
            button.onClick.Invoke();
        }
    }
}
