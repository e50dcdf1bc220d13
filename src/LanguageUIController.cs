/*
 * Builds the language selection menu and keeps its toggles in step with the saved language. Start
 * clones one button per supported language from a template and then toggles the current one. A
 * click asks the game manager to change the language, and the language changed event sets the
 * toggles again.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using CUL.UI;

public class LanguageUIController : UIViewController {
    public GameObject languageButtonRef;
    public GameObject backButton;
    public GameObject okButton;
    private List<LanguageButton> languageButtons = new List<LanguageButton>();

    bool hasBuilt = false;
    private void Awake() {
        GameManager.Event_GameManager_LanguageChanged += OnLanguageChanged;
    }

    void OnDestroy() {
        GameManager.Event_GameManager_LanguageChanged -= OnLanguageChanged;
    }

    /// <summary>
    /// The hasBuilt flag keeps the buttons from being built twice, and it stops language changed
    /// events from refreshing a list that is still empty.
    /// </summary>
    private void Start() {
        if(!hasBuilt) {
            BuildLanguageButtons();
            hasBuilt = true;
            RefreshLanguageButtons();
        }
    }

    /// <summary>
    /// At startup only OK is shown; when opened later only Back is shown.
    /// </summary>
    public void SetContext(bool isOnStartup) {
        backButton.SetActive(!isOnStartup);
        okButton.SetActive(isOnStartup);
    }

    void OnLanguageChanged() {
        if(hasBuilt) {
            RefreshLanguageButtons();
        }
    }

    /// <summary>
    /// Each clone's id is its index in supportedLanguages, which is also its index in
    /// languageButtons, so later lookups by index line up. The template itself is hidden once
    /// cloning is done.
    /// </summary>
    private void BuildLanguageButtons() {
        int id = 0;

        foreach(var lang in GameManager.instance.supportedLanguages) {
            var go = Instantiate(languageButtonRef, languageButtonRef.transform.parent);
            
            var lb = go.GetComponent<LanguageButton>();
            languageButtons.Add(lb);
            lb.Init(id, lang);

            id++;
        }
        languageButtonRef.SetActive(false);
    }

    /// <summary>
    /// Clears every toggle, then turns on the button whose language name matches the saved
    /// language. If the saved language is null or matches no entry, no button stays toggled.
    /// </summary>
    private void RefreshLanguageButtons() {
        foreach(LanguageButton lb in languageButtons) {
            lb.SetToggle(false);
        }

        string currentLanguage = PlayerData.instance.GetLanguage();
        if(currentLanguage != null) {
            for(int i = 0; i < GameManager.instance.supportedLanguages.Count; i++) {
                if(currentLanguage == GameManager.instance.supportedLanguages[i].languageName) {
                    languageButtons[i].SetToggle(true);
                    break;
                }
            }
        }

    }

    /// <summary>
    /// Clicks are ignored while this view is not active.
    /// </summary>
    public void ButtonCallback(int buttonID) {
        if(!IsActive) { return; }

        string newLang = GameManager.instance.supportedLanguages[buttonID].languageName;
        GameManager.instance.RequestChangeLanguage(newLang);
    }

    public void BackButtonCallback() {
        if(!IsActive) { return; }
        GameManager.instance.LanguageUICompleteCallback();
    }
}
