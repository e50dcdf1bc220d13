/*
 * Responds to a Trigger message by asking the render rig for a camera shake whose strength and
 * duration are each raised by a random amount.
 */
using UnityEngine;

public class CameraShakeTrigger : MonoBehaviour
{
    public float magnitude = 1.0f;
    [Tooltip("randomly add a fraction of this value")]
    public float magnitudeRandomAdd = 1.0f;
    public float time = 0.4f;
    [Tooltip("randomly add a fraction of this value")]
    public float timeRandomAdd = 0.2f;

    void Trigger()
    {
        Shake();
    }

    void Shake()
    {
        // Random.value lies in 0 to 1, so with the defaults magnitude falls between 1 and 2 and
        // time between 0.4 and 0.6.
        RenderRigManager.instance.CameraShake(magnitude + (magnitudeRandomAdd * Random.value), time + (timeRandomAdd * Random.value));
    }
}
