/*
 * Spins a RectTransform about z at a speed chosen once in Awake. For example, speed 90 with
 * speedRand 30 gives 90 to 120 degrees per second, and it may be randomly reversed.
 */
using UnityEngine;

public class RectRotator : MonoBehaviour
{
    private RectTransform rect;

    [Tooltip("degrees per second")]
    public float speed = 1;
    [Tooltip("Randomised speed to add on top. speed + this * (random.value)")]
    public float speedRand;
    public bool useRealTime = true;
    private float rotSpeed;

    public bool randomiseDirection;
    private bool reverse;

    private Quaternion origRot;
    public bool resetOnEnable;

    void Awake() {
        rect = GetComponent<RectTransform>();
        rotSpeed = speed + speedRand * Random.value;
        if (randomiseDirection) reverse = Random.value > 0.5f;
        // The starting rotation is kept so Reset, also run from OnEnable when resetOnEnable is
        // set, can restore it.
        origRot = rect.rotation;
    }

    void OnEnable()
    {
        if (resetOnEnable) Reset();
    }

    public void Reset()
    {
        rect.rotation = origRot;
    }

    void Update() {
        // Unscaled time by default, so it keeps spinning when timeScale is zero.
        rect.Rotate(0, 0, (!useRealTime ? Time.deltaTime: Time.unscaledDeltaTime) * (!reverse ? rotSpeed : -rotSpeed));
    }
}
