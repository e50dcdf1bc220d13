/*
 * Shows an on/off state by switching a Button's normal and highlighted colours between its
 * starting normal colour and falseCol. It can also recolour an indicator Image. When on, an
 * ImageColourCycler on the indicator is re-enabled; without one, the indicator's starting colour
 * is restored.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleButton : MonoBehaviour {

	private Color trueCol;
	private Button button;

	public Color falseCol = Color.grey;

	[Header("Toggle Indicator")]
	public Image toggleIndicator;
	private Color toggleIndicatorTrue;
	public Color toggleIndicatorFalse;
	private ImageColourCycler toggleIndicatorCycler;

	private bool toggle = true;

	public void Awake () {

		button = GetComponent<Button>();
		trueCol = button.colors.normalColor;
		if (toggleIndicator) {
			toggleIndicatorTrue = toggleIndicator.color;
			toggleIndicatorCycler = toggleIndicator.GetComponent<ImageColourCycler>();
		}
	}

	public void SetToggle (bool isOn) {
		toggle = isOn;
		var colBlock = button.colors;
		colBlock.normalColor = !toggle ? falseCol : trueCol;
		// Highlighted matches normal, so hovering shows the same colour as the toggle state.
		colBlock.highlightedColor = colBlock.normalColor;
		button.colors = colBlock;
		if (toggleIndicator) {
			if (toggle) {
				if (toggleIndicatorCycler) {
					toggleIndicatorCycler.enabled = true;
				}
				else {
                	toggleIndicator.color = toggleIndicatorTrue;
				}
			}
			else {
				if (toggleIndicatorCycler) {
					// The cycler is disabled before recolouring, or its next Update would
					// overwrite toggleIndicatorFalse.
					toggleIndicatorCycler.enabled = false;
				}
				toggleIndicator.color = toggleIndicatorFalse;
			}
		}
	}
}
