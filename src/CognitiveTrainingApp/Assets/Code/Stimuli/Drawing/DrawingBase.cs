/*
 * Holds the settings shared by the drawing stages: instructions, erasing, a delay before the
 * continue button, and a continue arrow. Class attributes declare each editor field with its label
 * and default; the delay defaults to 10 s with a minimum of 0.
 */
using System;
using RALNOFEN.Parameters;
using Stimuli;

// Drawing Base Stage
namespace ACT.Drawing
{
    /// <summary>
    /// Common settings shared by the drawing stages.
    /// </summary>
    [MultiLineStringFieldDisplay("Instructions", "Instructions", "")]
    [BoolDisplay("AllowErase", "Allow Erasing", false)]
    [IntFieldDisplay("ContinueButtonDelay", "Continue Button Delay", 10, 0, Int32.MaxValue, "s")]
    [BoolDisplay("ShowContinueArrow", "Show Continue Arrow", false)]
    public abstract class DrawingBaseStageInfo : GeneralBatteryStageInfo
    {
        /// <summary>
        /// DisplayInputField ties the property to the attribute with the same key, so both strings
        /// must change together.
        /// </summary>
        [DisplayInputField("Instructions")]
        public string Instructions { get; set; }

        [DisplayInputField("AllowErase")]
        public bool AllowErase { get; set; }

        [DisplayInputField("ContinueButtonDelay")]
        public int ContinueButtonDelay { get; set; }

        /// <summary>
        /// Gives this field an ordering value of 1000 instead of the default.
        /// </summary>
        [OverrideDefaultOrdering(1000)]
        [DisplayInputField("ShowContinueArrow")]
        public bool ShowContinueArrow { get; set; }

        /// <summary>
        /// DisplayText and DisplayName both return StageLabel, so the stage label drives both.
        /// </summary>
        public override string DisplayText => StageLabel;

        public override string DisplayName => StageLabel;
    }
}
