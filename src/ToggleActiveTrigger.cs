/*
 * Shows or hides this object's children. Trigger flips the stored state, TriggerBool sets it
 * directly, and Awake applies startActive.
 */
using UnityEngine;

public class ToggleActiveTrigger : MonoBehaviour {

	[Tooltip("whether child object start active or inactive")]
	public bool startActive = true;

	private bool active = true;

	void Awake() {
		active = startActive;
		SetChildren(active);
	}

	public void Trigger() {
		active = !active;
		SetChildren(active);
	}

	public void TriggerBool(bool b) {
		active = b;
		SetChildren(active);
	}

	/// <summary>
	/// Every child is set to the given state, so any child changed elsewhere is brought back in
	/// line.
	/// </summary>
	private void SetChildren(bool active) {
		foreach (var c in this.transform.GetChildren()) {
			c.gameObject.SetActive(active);
		}
	}

}
