/*
 * Each frame copies the chosen axes of a target position onto this transform and leaves the other
 * axes unchanged.
 */
using UnityEngine;

public class FollowRacer: MonoBehaviour
{
    public bool followX = true;
    public bool followY = true;
    public bool followZ;

    private GameObject racer;
    private Rigidbody2D rbody;

    private Vector3 targetPos;

    void Update ()
    {
        // While no player is cached, it is looked up from GameManager each frame until one exists.
        if (racer == null) FindRacer();
        if (racer) {
            // Rigidbody2D.position is a Vector2, so targetPos.z is 0 while following the player.
            targetPos = rbody.position;
        }
        else {
            // With no player found, the object follows the main camera instead.
            targetPos = Camera.main.transform.position;
        }

        Vector3 newPos = transform.position;
        if (followX) newPos.x = targetPos.x;
        if (followY) newPos.y = targetPos.y;
        if (followZ) newPos.z = targetPos.z;

        transform.position = newPos;
    }

    void FindRacer () {
        if (GameManager.instance && GameManager.instance.player) {
            racer = GameManager.instance.player;
            rbody = racer.GetComponent<Rigidbody2D>();
        }
    }
}
