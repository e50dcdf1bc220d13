/*
 * Makes a wall piece spin when it spawns and flicker out after its first collision. Awake turns
 * off the EdgeCollider2D on each child and sets the Rigidbody2D's spin, either fixed or random.
 * The first OnCollisionEnter2D starts Die, and the dying flag stops later hits from starting it
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CollapseWall : MonoBehaviour
{
    // randomVelocity overrides initialVelocity
    [Tooltip("overrides the initial. between -90 and 90")]
    public bool randomVelocity;
    public float initialVelocity;

    bool dying;

    public void Awake()
    {
        DisableEdgeColliders();
        SetInitialVelocity();
    }

    /// <summary>
    /// Rigidbody2D angular velocity is in degrees per second, so the random case spins up to a
    /// quarter turn per second either way. A Rigidbody2D must be on this object.
    /// </summary>
    void SetInitialVelocity()
    {
        Rigidbody2D r = GetComponent<Rigidbody2D>();

        if (randomVelocity)
            r.angularVelocity = Random.Range(-90f, 90f);
        else
            r.angularVelocity = initialVelocity;
    }

    void DisableEdgeColliders()
    {
        foreach (Transform t in transform.GetChildren())
        {
            EdgeCollider2D e = t.GetComponent<EdgeCollider2D>();
            if (e)
                e.enabled = false;
        }
    }

    public void OnCollisionEnter2D(Collision2D collision)
    {
        if (!dying)
            StartCoroutine(Die());
    }

    IEnumerator Die()
    {
        dying = true;
        float t = 0.6f;

        List<MeshRenderer> childRenderers = new List<MeshRenderer>();
        foreach (Transform tf in transform.GetChildren())
        {
            MeshRenderer m = tf.GetComponent<MeshRenderer>();
            if (m)
                childRenderers.Add(m);
        }

        // Each frame flips every child MeshRenderer for 0.6 s of scaled time. At 60 fps that is
        // about 36 flips before Destroy.
        while (t > 0)
        {
            foreach (MeshRenderer m in childRenderers)
                m.enabled = !m.enabled;

            t -= Time.deltaTime;

            yield return null;
        }

        Destroy(gameObject);
    }
}
