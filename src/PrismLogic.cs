/*
 * Plays a scripted prism sequence once Trigger is called. It hides the listed objects, fades the
 * prism out, slows time, switches themes, applies HackRacerValues and shows a counter. It then
 * runs four forced cutscenes with real-time pauses between them before completing the challenge
 * silently. Every wait uses real time because the time scale stays lowered throughout, and
 * StopTime and StartTime bracket each cutscene to save and restore the scale around a near-freeze.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PrismLogic : MonoBehaviour
{
    public GameObject prism;
    public List<GameObject> disableList;
    public string cutscene1;
    public string cutscene2;
    public string cutscene3;
    public string cutscene4;

    public GameObject prismCounter;
    public GameObject prismCounterAnimated;
    public GameObject prismWireframeFront;

    [SoundGroup] public string counterAppear;
    [SoundGroup] public string alarmSound;

    float currentTimeScale = 1;

    public void Trigger()
    {
        StartCoroutine(PrismSequence());
    }

    IEnumerator PrismSequence()
    {
        foreach (GameObject g in disableList)
            g.SetActive(false);

        LeanTween.color(prism, Color.white.OverrideAlpha(0), 0.5f)
            .setEase(LeanTweenType.easeOutCubic).setOnComplete(() =>
        {
            prism.SetActive(false);
        });

        // The tween eases the time scale from 1 to 0.3 over 0.5 s. It ignores the time scale
        // itself; otherwise the slowdown it applies would stretch its own run.
        LeanTween.value(gameObject, 1, 0.3f, 0.5f)
            .setIgnoreTimeScale(true)
            .setEase(LeanTweenType.easeOutCubic)
            .setOnUpdate((float v) =>
        {
            GameManager.instance.SetTimeScale(v);
        });

        ThemeManager.instance.LerpToTheme("prismFlash", 0.1f, false);

        yield return null;
        yield return null;

        ThemeManager.instance.LerpToTheme("prismDark", 0.2f, false);

        // Needs a HackRacerValues on this object, which rewrites the player Racer's forces.
        GetComponent<HackRacerValues>().HackValues();

        yield return new WaitForSecondsRealtime(3.5f);
        MasterAudio.PlaySoundAndForget(counterAppear);
        prismCounter.SetActive(true);
        prismCounterAnimated.GetComponent<FeedbackPulse>().Pulse();
        LeanTween.scale(prismCounterAnimated, prismCounterAnimated.transform.localScale * 1.25f, 0.8f).setIgnoreTimeScale(true);

        yield return new WaitForSecondsRealtime(3);

        StopTime();
        yield return StartCoroutine(CutsceneManager.instance.ForceCutscene(cutscene1));
        StartTime();

        yield return new WaitForSecondsRealtime(3);
        
        StopTime();
        yield return StartCoroutine(CutsceneManager.instance.ForceCutscene(cutscene2));
        StartTime();

        yield return new WaitForSecondsRealtime(5);

        StopTime();
        yield return StartCoroutine(CutsceneManager.instance.ForceCutscene(cutscene3));
        StartTime();

        yield return new WaitForSecondsRealtime(1);

        // Started without yield, so the alarm runs alongside the last cutscene and keeps looping
        // after it.
        StartCoroutine(BackgroundAlarm());

        LineRenderer[] lines = prismWireframeFront.GetComponentsInChildren<LineRenderer>();
        foreach (LineRenderer r in lines)
            r.endColor = r.startColor = Color.red;

        yield return new WaitForSecondsRealtime(2);

        StopTime();
        yield return StartCoroutine(CutsceneManager.instance.ForceCutscene(cutscene4));
        StartTime();

        ChallengeManager.instance.CompleteAndExitSilently();
    }

    IEnumerator BackgroundAlarm()
    {
        float sndVol = 1;
        while (true)
        {
            MasterAudio.PlaySoundAndForget(alarmSound, sndVol);
            // The volume steps through 1, 0.85, 0.7, 0.55 and 0.4, then stays at 0.25. Each cycle
            // takes 0.05 + 1.1 = 1.15 real seconds.
            sndVol = Mathf.Max(sndVol - 0.15f, 0.25f);


            ThemeManager.instance.LerpToTheme("prismError", 0.05f, true);
            yield return new WaitForSecondsRealtime(0.05f);

            ThemeManager.instance.LerpToTheme("prismErrorDark", 0.8f, true);
            yield return new WaitForSecondsRealtime(1.1f);
        }

    }

    void StopTime()
    {
        // The saved scale is overwritten on each call, so StopTime and StartTime must pair without
        // nesting. A second StopTime would save 0.05.
        currentTimeScale = Time.timeScale;
        GameManager.instance.SetTimeScale(0.05f);
    }

    void StartTime()
    {
        GameManager.instance.SetTimeScale(currentTimeScale);
    }
}
