/*
 * Sits as a trigger area that emits navigation shockwaves every shockwaveFrequency real seconds
 * while idle. The first time the player enters, it stops the shockwaves, locks input, slows the
 * racer and shows a following particle object. It then eases time scale down to 0.3, teleports the
 * racer to the target, forces new input state and eases time back to 1. The fired flag limits the
 * sequence to one run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CUL.UI;

public class WormHole : MonoBehaviour
{

    [Header("teleport target")]
    public GameObject teleportTarget;
    [Header("Shockwaves")]
    public GameObject navShockwave;
    public float shockwaveFrequency = 1.0f;
    Coroutine shockwaveCo;
    [Header("misc")]
    public GameObject PS;
    /// <summary>
    /// fired is never cleared here.
    /// </summary>
    bool fired = false;

    void Start()
    {
        // The particle object stays hidden until the teleport starts.
        PS.SetActive(false);
        StartShockwaves();
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject == GameManager.instance.player && !fired)
        {
            StartCoroutine(TeleportSequence());
        }
    }

    void StartShockwaves()
    {
        shockwaveCo = StartCoroutine(SpawnShockwaves());
    }

    void StopShockwaves()
    {
        // shockwaveCo is set in Start, so this must run after Start.
        StopCoroutine(shockwaveCo);
    }

    IEnumerator SpawnShockwaves()
    {
        while (true)
        {
            GameObject go = Instantiate(navShockwave);
            go.transform.position = transform.position;
            // Shockwaves are placed under the wormhole's parent rather than under the wormhole
            // itself.
            go.transform.parent = transform.parent;
            // The real-time wait keeps spawning steady when time scale changes.
            yield return new WaitForSecondsRealtime(shockwaveFrequency);
        }
    }

    IEnumerator TeleportSequence()
    {
        // Setting fired first stops a second entry during the sequence from starting another run.
        fired = true;
        StopShockwaves();
        DisablePlayer();
        // The racer keeps 40% of its velocity.
        GameManager.instance.player.GetComponent<Rigidbody2D>().velocity *= 0.4f;
        //freeze the world
        PS.SetActive(true);
        PS.GetComponent<FollowRacer>().enabled = true;
        // Time scale eases from 1 to 0.3 over 0.5 s; setIgnoreTimeScale keeps the tween itself
        // from being slowed by the change it makes.
        LeanTween.value(gameObject, 1.0f, 0.3f, 0.5f).setIgnoreTimeScale(true).setEase(LeanTweenType.easeOutCubic).
            setOnUpdate((float v) =>
            {
                GameManager.instance.SetTimeScale(v);
            });
        // Real-time waits are used because time scale is reduced during this stretch.
        yield return new WaitForSecondsRealtime(2.2f);
        PS.GetComponent<FollowRacer>().enabled = false;
        GameManager.instance.player.GetComponent<Racer>().TeleportRacer(teleportTarget.transform.position, teleportTarget.transform.rotation);
        //hope for the best
        yield return new WaitForSecondsRealtime(1.0f);
        // Passing true gives SetInputState false for both values instead of true, while input
        // stays ignored.
        DisablePlayer(true);
        yield return new WaitForSecondsRealtime(0.5f);
        // The tween starts from the current time scale, normally 0.3 by now, and eases in over 3.5
        // s, so most of the recovery comes near the end.
        LeanTween.value(gameObject, Time.timeScale, 1.0f, 3.5f).setIgnoreTimeScale(true).setEase(LeanTweenType.easeInCubic).
            setOnUpdate((float v) =>
            {
                GameManager.instance.SetTimeScale(v);
            });
    }

    void DisablePlayer(bool accelerate = false)
    {
        var racer = GameManager.instance.player.GetComponent<Racer>();
        InputHandler inputHandler = racer.GetComponent<InputHandler>();
        var racingUI = UINavigationController.Instance.CachedUIViews["RacingUI"].GetComponent<RacingUIController>();
        inputHandler.SetIgnoreInput(true);
        inputHandler.SetInputState(!accelerate, !accelerate);
        racingUI.SetIgnoreInput(true);
    }
}
