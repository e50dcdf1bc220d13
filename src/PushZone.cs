// The game's own PushZone, re-created from its callers in src/ (not the original source).
using System.Collections.Generic;
using UnityEngine;

// A push zone: its "ZonePush" trigger children are found by the racer (Racer.IntoPushZone looks at
// the trigger's parent). The zone's own Rigidbody2D (kinematic) holds those triggers, so their
// enter/exit messages reach it too; every dynamic body inside is pushed along the zone's up axis.
public class PushZone : MonoBehaviour
{
    public float force = 30f;

    readonly List<Rigidbody2D> inside = new List<Rigidbody2D>();

    public Vector2 direction => transform.up;

    void OnTriggerEnter2D(Collider2D other)
    {
        Rigidbody2D rb = other.attachedRigidbody;
        if (rb && rb.bodyType == RigidbodyType2D.Dynamic && !inside.Contains(rb)) inside.Add(rb);
    }

    void OnTriggerExit2D(Collider2D other)
    {
        inside.Remove(other.attachedRigidbody);
    }

    void OnDisable()
    {
        inside.Clear();
    }

    void FixedUpdate()
    {
        inside.RemoveAll(rb => !rb);
        foreach (Rigidbody2D rb in inside) rb.AddForce(direction * force);
    }
}
