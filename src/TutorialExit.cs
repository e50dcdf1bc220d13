/*
 * When triggered, places the tutorial exit near the player at a random angle off the player's
 * facing, starts navigation shockwaves and spins its first child. Every frame it pulls the exit
 * back so it stays within maxDist of the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialExit : MonoBehaviour
{

    [Header("Shockwaves")]
    public GameObject navShockwave;
    public float spawnDist = 150.0f;
    public float maxDist = 200.0f;
    public float shockwaveFrequency = 1.0f;

    public void Trigger()
    {
        const float maxAngle = 80.0f;
        const float minAngle = 20.0f;
        // The angle is 20 to 80 degrees to either side, so the exit never lies straight ahead.
        float angle = Random.Range(minAngle, maxAngle) * (Random.value > 0.5f ? -1 : 1);
        float playerRot = GameManager.instance.player.transform.rotation.eulerAngles.z;
        // Vector2.up is turned by the player's z rotation plus the angle; with the player at 0 and
        // an angle of 30, the exit sits 150 units away, 30 degrees anticlockwise from up.
        Vector3 offset = Quaternion.Euler(0, 0, playerRot + angle) * Vector2.up * spawnDist;
        transform.position = GameManager.instance.player.transform.position + offset;
        StartCoroutine(SpawnShockwaves());
        // This needs a first child with a Rigidbody2D.
        transform.GetChild(0).GetComponent<Rigidbody2D>().angularVelocity = -35.0f;
    }
    void Update()
    {
        if (GameManager.instance.player == null)
        {
            return;
        }
        Vector3 offset = GameManager.instance.player.transform.position - this.transform.position;
        // A player 250 units away drags the exit along the same line to exactly 200 units.
        if (offset.magnitude > maxDist)
        {
            offset.Normalize();
            offset *= maxDist;
            transform.position = GameManager.instance.player.transform.position - offset;
        }
    }


    IEnumerator SpawnShockwaves()
    {
        // The first shockwave spawns at once, then one per shockwaveFrequency of unscaled time, so
        // spawning goes on while time is paused. The loop has no exit.
        float timer = shockwaveFrequency;
        while (true)
        {
            GameObject go = Instantiate(navShockwave);
            go.transform.position = transform.position;
            go.transform.parent = transform;

            while (timer >= 0.0f)
            {
                timer -= Time.unscaledDeltaTime;
                yield return null;
            }
            timer = shockwaveFrequency;
        }
    }
}
