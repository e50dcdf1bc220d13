/*
 * Recolours the attached LineRenderer every frame with a random brightness around white and dims
 * it a further 10% on even frames, so the line flickers.
 */
using UnityEngine;

public class LockLineFlicker : MonoBehaviour
{
    LineRenderer lr;
    bool flicker;

    void Start()
    {
        lr = GetComponent<LineRenderer>();
    }

    void Update()
    {
        flicker = Time.frameCount % 2 == 0;
        lr.SetColors(GenCol(), GenCol());
    }

    Color GenCol()
    {
        Color c = Color.white;
        // Multiplying the Color scales alpha as well, and factors above 1 push channels past 1.
        c *= Random.Range(0.85f, 1.2f);
        if (flicker)
        {
            c *= 0.9f;
        }
        return c;
    }
}
