/*
 * Abstract base for question stages: it adds a title text and a continue-arrow flag to the general
 * battery stage settings, and uses the stage label as both display text and display name.
 */
using RALNOFEN.Parameters;
using Stimuli;

namespace ACT.Question
{
    [StringFieldDisplay(nameof(TitleText), "Title", "Question")]
    [BoolDisplay(nameof(ShowContinueArrow), "Show Continue Arrow", false)]
    public abstract class QuestionBaseStageInfo : GeneralBatteryStageInfo
    {
        [DisplayInputField(nameof(TitleText))]
        public string TitleText { get; set; }

        [DisplayInputField(nameof(ShowContinueArrow)), OverrideDefaultOrdering(1000)]
        public bool ShowContinueArrow { get; set; }

        public override string DisplayText => StageLabel;

        public override string DisplayName => StageLabel;
    }
}
