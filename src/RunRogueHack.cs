using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RunRogueHack : MonoBehaviour
{
    void Trigger()
    {
        StartCoroutine(co());
    }
    IEnumerator co()
    {
        GameManager.instance.SetTimeScale(0.0f);
        // Time stays frozen for the whole quiz and is restored to 1 only after RunQuiz finishes,
        // so any earlier time scale is not kept.
        yield return StartCoroutine(CutsceneManager.instance.RunQuiz("Escape_HackIntro", 9, "Escape_HackOutro"));
        GameManager.instance.SetTimeScale(1.0f);
    }
}
