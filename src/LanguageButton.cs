/*
 * Holds one language choice in the language menu: Init stores the button's index and shows the
 * localized name of the language, set right to left for Arabic, and a click reports that index
 * back to the controller.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LanguageButton : MonoBehaviour {
    public LanguageUIController controller;
    
    public ToggleButton toggleButton;

    public TextMeshProUGUI text;

    int buttonID;

    public void Init(int id, GameManager.SupportedLanguage lang) {
        buttonID = id;
        var label = Localization.Get("UI_" + lang.languageName);
        if(lang.languageName == GameManager.arabicLangName) {
            text.isRightToLeftText = true;
        }
        text.text = label;
    }

    public void SetToggle(bool val) {
        toggleButton.SetToggle(val);
    }

    public void OnClick() {
        controller.ButtonCallback(buttonID);
    }
}
