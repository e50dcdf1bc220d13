/*
 * Spawns count copies of prefab, one every spawnDelay seconds. Each copy appears 80 units behind
 * the player along its negative up axis, at a random depth, with the player's rotation and parent.
 */
using System.Collections;
using UnityEngine;

public class DummySpawner : MonoBehaviour
{
    public GameObject prefab;
    public int count = 20;
    public float spawnDelay = 1;

    void Trigger()
    {
        Begin();
    }

    void Begin()
    {
        StartCoroutine(SpawnDummies(count));
    }

    IEnumerator SpawnDummies(int count)
    {
        for (int i = 0; i < count; i++)
        {
            StartCoroutine(SpawnDummy());
            yield return new WaitForSeconds(spawnDelay);
        }
    }

    IEnumerator SpawnDummy()
    {
        GameObject player = GameManager.instance.player;

        Vector3 spawnPos = player.transform.position - player.transform.up * 80;
        spawnPos.z = Random.Range(-10f, 20f);

        GameObject dummy = Instantiate(prefab, spawnPos, player.transform.rotation);
        dummy.transform.parent = player.transform.parent;

        // The velocity, five times the player's, is set two frames after spawning rather than at
        // Instantiate.
        yield return null;
        yield return null;

        dummy.GetComponent<Rigidbody2D>().velocity = player.GetComponent<Rigidbody2D>().velocity * 5;
    }
}
