/*
 * On Trigger, pauses time and runs the escape-hack quiz through the cutscene manager between an
 * intro and an outro cutscene, then sets time scale back to 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RunRogueHack : MonoBehaviour
{
    void Trigger()
    {
        StartCoroutine(RunEscapeHackQuiz());
    }
    IEnumerator RunEscapeHackQuiz()
    {
        GameManager.instance.SetTimeScale(0.0f);
        // The quiz mode is passed as the integer value of the enum member.
        yield return StartCoroutine(CutsceneManager.instance.RunQuiz("Escape_HackIntro", (int)BinaryUIController.Mode.EscapeHack, "Escape_HackOutro"));
        GameManager.instance.SetTimeScale(1.0f);
    }
}
