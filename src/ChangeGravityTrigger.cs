/*
 * On Trigger, tweens the challenge gravity linearly from its current value to targetGrvity over
 * transTime seconds of unscaled time.
 */
using UnityEngine;

public class ChangeGravityTrigger : MonoBehaviour
{
    public float transTime = 1.0f;
    public float targetGrvity;

    void Trigger()
    {
        // Cancelling first stops an earlier tween on this object from fighting the new one.
        LeanTween.cancel(gameObject);
        // The value is compared exactly, with no tolerance.
        if (ChallengeManager.instance.gravity == targetGrvity) return;
        LeanTween.value(gameObject, ChallengeManager.instance.gravity, targetGrvity, transTime).setIgnoreTimeScale(true).
            setEase(LeanTweenType.linear).
            setOnUpdate((float v) =>
            {
                ChallengeManager.instance.SetGravity(v);
            });
    }
}
