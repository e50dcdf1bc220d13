/*
 * Makes the scene's BackgroundManager use a fixed seed. In debug mode it instead raises the seed
 * by one every second and reapplies it.
 */
using UnityEngine;
using System.Collections;

public class OverrideBackgroundRandomSeed : MonoBehaviour {

    public int seed;
    public bool debugCycle;

    private BackgroundManager bkg;

    void Start() {
        if (debugCycle) {
            StartCoroutine(DebugCycle());
            return;
        }

        SetSeed(seed);
    }

    void SetSeed(int s) {
        StartCoroutine(ApplySeedWhenReady(s));
    }

    IEnumerator ApplySeedWhenReady(int s) {
		// Polls once per frame until a BackgroundManager exists, so the seed is still applied when
		// the manager appears after Start.
		while (bkg == null) {
			bkg = FindObjectOfType<BackgroundManager> ();
			yield return null;
		}

		bkg.OverrideSeed(s);
	}

    public IEnumerator DebugCycle() {
        while (true) {
            yield return new WaitForSeconds(1f);
            this.seed += 1;
            Debug.Log("seed: " + this.seed);
            SetSeed(this.seed);
        }
    }
}
