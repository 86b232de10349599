/*
 * Draws a fill bar and percentage label from a script variable: ApplyConfiguration reads the
 * battery's progress configuration and current value, hiding the bar when either is missing, and
 * Update redraws the fill each frame from ProgressValue over ProgressMax.
 */
using RALNOFEN.Scripting;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBarUI : MonoBehaviour
{
	// -- Variables & Objects -- 
	[Header("UI Elements")]
	[SerializeField]
	private RectTransform progressImageTransform;
	[SerializeField]
	private Text progressText;

	public double ProgressValue { get; set; }
	public double ProgressMax { get; set; }
	public bool ShowProgressText { get; set; } = true;


	// -- Init & Update Methods -- 
	private void Awake()
	{
		this.progressText.gameObject.SetActive(this.ShowProgressText);

		// Starts hidden; only ApplyConfiguration shows it.
		this.gameObject.SetActive(false);
	}

	private void Update()
	{
		// A zero or negative maximum skips drawing and avoids dividing by zero.
		if (this.ProgressMax <= 0.0)
			return;

		// For 30 of 40 the ratio is 0.75, giving "75%" and a fill anchored to 0.75 of the width;
		// values past the maximum clamp to 100%.
		float percentage = Mathf.Clamp01((float)(this.ProgressValue / this.ProgressMax));
		float percentageValue = percentage * 100.0f;

		this.progressText.text = string.Format("{0:F0}%", percentageValue);
		this.progressImageTransform.anchorMax = new Vector2(percentage, 1.0f);
	}

	public void ApplyConfiguration(GlobalRuntimeContext scriptContext)
	{
        if (!BatteryManager.HasConfiguration<ProgressConfigurationOptions>())
        {
			this.gameObject.SetActive(false);
            return;
        }

		ProgressConfigurationOptions progressConfiguration = BatteryManager.GetConfiguration<ProgressConfigurationOptions>();

        if (progressConfiguration.MaxProgress <= 0 || !scriptContext.VariableExists(progressConfiguration.CurProgressKey))
        {
			this.gameObject.SetActive(false);
			return;
        }

		this.gameObject.SetActive(true);

		this.ProgressValue = scriptContext.GetExistingValue<double>(progressConfiguration.CurProgressKey);
		this.ProgressMax = progressConfiguration.MaxProgress;
		this.ShowProgressText = progressConfiguration.ShowProgressText;
		this.progressText.gameObject.SetActive(this.ShowProgressText);

        // Draws the new value at once rather than waiting for the next frame.
        this.Update();
    }
}
