// The game's own CameraShake, re-created from its callers in src/ (not the original source).
using UnityEngine;

// Shakes its transform (scaled time) by a random offset that dies away over the shake's time. Only
// the offset is added and taken off again, so whatever else moves the transform keeps its say. A
// shake during another keeps the stronger and the longer of the two.
public class CameraShake : MonoBehaviour
{
    Vector3 applied;
    float magnitude, duration, left;

    public void Shake(float magnitude, float time)
    {
        this.magnitude = Mathf.Max(left > 0f ? this.magnitude * left / duration : 0f, magnitude);
        duration = left = Mathf.Max(left, time);
    }

    void Update()
    {
        if (left <= 0f) return;
        left -= Time.deltaTime;
        Vector3 offset = left > 0f ? (Vector3)(Random.insideUnitCircle * magnitude * (left / duration)) : Vector3.zero;
        transform.localPosition += offset - applied;
        applied = offset;
    }

    void OnDisable()
    {
        transform.localPosition -= applied;
        applied = Vector3.zero;
        left = 0f;
    }
}
