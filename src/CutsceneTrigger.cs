/*
 * Plays a named cutscene when the player enters this 2D trigger box or when Trigger is called. It
 * can pause time for the cutscene, then forwards a Trigger message to a follow-up object. The
 * fired flag blocks replays until Reset clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class CutsceneTrigger : MonoBehaviour
{
    public string cutscene;
    [HideInInspector] public bool fired = false;

    [Header("Trigger after...")]
    public GameObject triggerAfter;
    public bool stopTime = true;
    public bool suppressTrigger;


    public void Awake()
    {
        // With suppressTrigger set, the collider is turned off so the cutscene can only start
        // through Trigger.
        if (suppressTrigger)
        {
            var boxCollider = GetComponent<BoxCollider2D>();
            if (boxCollider) boxCollider.enabled = false;
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (!suppressTrigger && other.gameObject == GameManager.instance.player)
        {
            Trigger();
        }
    }

    public void Trigger()
    {
        StartCoroutine(TriggerCo());
    }

    public IEnumerator TriggerCo()
    {
        // The guards run before fired is set, so a call that fails one of them leaves the trigger
        // able to fire later.
        if (fired) yield break;
        if (cutscene == null) yield break;
        if (GameManager.instance.player == null) yield break;
        if (CutsceneManager.instance == null) yield break;
        fired = true;
        if (stopTime)
        {
            GameManager.instance.SetTimeScale(0.0f);
        }
        // Waiting for the cutscene means time stays paused and triggerAfter is reached only once
        // it ends.
        yield return StartCoroutine(CutsceneManager.instance.ForceCutscene(cutscene));
        if (stopTime)
        {
            GameManager.instance.SetTimeScale(1.0f);
        }
        Trigger(triggerAfter);
    }

    void Trigger(GameObject target)
    {
        if (target)
        {
            // SendMessage needs a receiver by default and logs an error if the target has no
            // Trigger method.
            target.SendMessage("Trigger");
        }
    }

    public void Reset()
    {
        fired = false;
    }
}
