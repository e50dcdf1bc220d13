/*
 * Acts as short-lived debris: it drifts with drag, spins, fades along a curve and flickers, then
 * destroys itself after a randomised lifetime.
 */
using UnityEngine;

public class LockLineFragment : MonoBehaviour
{
    float life;
    float lifeTotal;
    public float lifetime = 1.0f;
    public float lifetimeVariance = 0.3f;
    MeshRenderer mr;
    Quaternion originalRot;
    public Vector3 pushVel;
    public float drag;
    Vector3 vel;
    public float rotSpeed;
    float spinSpeed;
    public AnimationCurve fade;

    // Use this for initialization
    void Start()
    {
        // Movement is rotated by the starting rotation, so the spin added later does not change
        // the direction of travel.
        originalRot = transform.rotation;
        mr = GetComponent<MeshRenderer>();
        // The lifetime falls between 1.0 and 1.3 seconds with the defaults.
        lifeTotal = Random.Range(lifetime, lifetime + lifetimeVariance);
        vel = pushVel * Random.value;
        // Only the x component gets a random sign.
        if (Random.value < 0.5f) vel.x *= -1.0f;
        spinSpeed = rotSpeed * Random.value;
        if (Random.value < 0.5f) spinSpeed *= -1.0f;
    }

    // Update is called once per frame
    void Update()
    {
        Color c = Color.white;
        // life / lifeTotal runs from 0 to about 1, so the curve is sampled over that range.
        c.a *= fade.Evaluate(life / lifeTotal);
        if (Time.frameCount % 2 == 0) c.a *= 0.7f;
        mr.material.color = c;
        transform.position += originalRot * vel * Time.deltaTime;
        // Drag removes a fraction of velocity each frame; drag 2 at 60 fps multiplies it by about
        // 0.967 per frame.
        vel *= (1.0f - drag * Time.deltaTime);
        transform.Rotate(0.0f, 0.0f, spinSpeed * Time.deltaTime);
        life += Time.deltaTime;
        if (life > lifeTotal)
        {
            Destroy(gameObject);
            return;
        }
    }
}
