/*
 * Keeps a marker partway between its start point and the player and emits shockwaves from it.
 * StartCo polls each frame until GameManager.instance.player is set, then places the marker and
 * starts the shockwave loop. From then on, Update repositions the marker every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MessageSignal : MonoBehaviour
{
    [Header("Shockwaves")]
    public GameObject navShockwave;
    Coroutine shockwaveCo;

    Vector3 origPos;
    GameObject player;

    [Tooltip("position to place itself between it's original position and the player's position")]
    public float delta = 0.5f;

    public float shockwaveFrequency = 1;

    public void Awake()
    {
        origPos = this.transform.position;
    }

    void Start()
    {
        StartCoroutine(StartCo());
    }

    IEnumerator StartCo()
    {
        while (player == null)
        {
            player = GameManager.instance.player;
            yield return null;
        }

        UpdatePosition();

        StartCoroutine(SpawnShockwaves());
    }

    private void Update()
    {
        if (player)
            UpdatePosition();
    }

    void UpdatePosition()
    {
        // A delta of 0.5 puts the marker at the midpoint; 0 leaves it at origPos, and 1 puts it on
        // the player.
        this.transform.position = Vector3.Lerp(origPos, player.transform.position, delta);
    }

    IEnumerator SpawnShockwaves()
    {
        while (true)
        {
            GameObject shockwave = Instantiate(navShockwave);
            shockwave.transform.position = this.transform.position;
            shockwave.transform.parent = this.transform;
            
            // The wait uses real time, so the time scale does not change the spacing. Shockwaves
            // are parented here, so they move with the marker.
            yield return new WaitForSecondsRealtime(shockwaveFrequency);
        }
    }
}
