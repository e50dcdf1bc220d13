using UnityEngine;

public class HackRacerValues : MonoBehaviour
{
    [Header("explicit values")]
    public float force;
    public float forceWallThrust;
    public float forceWallRepel;

    [Header("multipliers")]
    public float forceMulti = 1;
    public float forceWallThrustMulti = 1;
    public float forceWallRepelMulti = 1;

    private void Trigger()
    {
        HackValues();
    }

    /// <summary>
    /// Explicit values are applied first, then multipliers scale the result; a zero value or a
    /// multiplier of 1 leaves that field untouched.
    /// </summary>
    public void HackValues()
    {
        Racer r = GameManager.instance.player.GetComponent<Racer>();

        if (force != 0) r.force = force;
        if (forceWallThrust != 0) r.forceWallThrust = forceWallThrust;
        if (forceWallRepel != 0) r.forceWallRepel = forceWallRepel;

        if (forceMulti != 1) r.force *= forceMulti;
        if (forceWallThrustMulti != 1) r.forceWallThrust *= forceWallThrustMulti;
        if (forceWallRepelMulti != 1) r.forceWallRepel *= forceWallRepelMulti;

    }
}
