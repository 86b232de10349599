/*
 * Displays a color as an opaque swatch and shows its alpha separately as a filler bar's height.
 */
using UnityEngine;
using UnityEngine.UI;

using RALNOFEN.Utility;

public class ColorWidget : MonoBehaviour {
	public Text label;
	public Image colorSwatch;
	public RectTransform alphaSwatchFiller;
	public Button settingButton;

	public void SetColor(Color newColor) {
		Color displayColor = newColor;
		displayColor.a = 1;
		colorSwatch.color = displayColor;
		// For example, alpha 0.25 puts the filler's top anchor at a quarter of its parent's
		// height.
		alphaSwatchFiller.anchorMax = new Vector2(1, newColor.a);
	}
}
