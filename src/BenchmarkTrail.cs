// The game's own BenchmarkTrail, re-created from its callers in src/ (not the original source).
using UnityEngine;

// Draws the benchmark track: travels its points in order at a set speed (scaled time), its trail
// renderer leaving the line behind. RenderRigManager's benchmark waits for YaDone before measuring.
public class BenchmarkTrail : MonoBehaviour
{
    public Transform[] points;
    public float speed = 40f;
    int next;

    void Start()
    {
        if (points.Length > 0) transform.position = points[0].position;
        next = 1;
    }

    void Update()
    {
        if (YaDone()) return;
        Vector3 target = points[next].position;
        transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);
        if (transform.position == target) next++;
    }

    public bool YaDone()
    {
        return points == null || points.Length == 0 || next >= points.Length;
    }
}
