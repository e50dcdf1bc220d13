// Host plumbing (not part of the game or of Unity): gives the objects the game clones at run time
// names a command script can reach by path. Map nodes become "Challenge07" (their button, which
// the node moves beside itself, "Challenge07Button"), file and talk nodes "File03" and "Talk05";
// language buttons become "Language_English".
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public class FrontEndNames : MonoBehaviour
    {
        void LateUpdate()
        {
            foreach (GalaxyUIController galaxy in GetComponentsInChildren<GalaxyUIController>(true))
            {
                foreach (KeyValuePair<int, ChallengeControl> node in galaxy.challengeControls)
                {
                    if (!node.Value) continue;
                    string name = string.Format("Challenge{0:00}", node.Key);
                    node.Value.name = name;
                    node.Value.button.name = name + "Button";
                    node.Value.text.name = name + "Text";
                }
                foreach (MiscControl node in galaxy.miscControls)
                    if (node) node.name = string.Format(node.controlType == MiscControl.ControlType.TalkNode ? "Talk{0:00}" : "File{0:00}", node.id);
            }

            if (GameManager.instance == null) return;
            List<GameManager.SupportedLanguage> languages = GameManager.instance.supportedLanguages;
            foreach (LanguageUIController view in GetComponentsInChildren<LanguageUIController>(true))
            {
                int i = 0;
                foreach (LanguageButton b in view.GetComponentsInChildren<LanguageButton>(true))
                {
                    if (b.gameObject == view.languageButtonRef) continue;
                    if (i < languages.Count) b.name = "Language_" + languages[i].languageName;
                    i++;
                }
            }
        }
    }
}
