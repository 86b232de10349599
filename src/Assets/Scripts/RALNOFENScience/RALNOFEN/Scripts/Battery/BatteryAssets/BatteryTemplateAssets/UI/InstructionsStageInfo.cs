// The battery stage that shows a page of text (InstructionsPanelUI).
using RALNOFEN.Parameters;

namespace Stimuli
{
    /// <summary>
    /// Stage showing a header and a page of instruction text.
    /// </summary>
    [PropertyChoiceTitle ("Instructions", "Instruction", renderer = ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo ("Show the user a page of text.")]
    [StringFieldDisplay ("StageLabel", "Stage Label", "Instructions")]
    [StringFieldDisplay ("Header", "Header", "Instructions")]
    [MultiLineStringFieldDisplay ("InstructionsText", "Instructions", "")]
    public class InstructionsStageInfo : GeneralBatteryStageInfo
    {
        [DisplayInputField ("Header")]
        public string HeaderText { get; set; }

        [DisplayInputField ("InstructionsText")]
        public string InstructionsText { get; set; }

        /// <summary>
        /// Fixed type name; both the list text and the name show StageLabel.
        /// </summary>
        public override string DisplayStageTypeText => "Instructions";

        public override string DisplayText => StageLabel;

        public override string DisplayName => StageLabel;

        public InstructionsStageInfo ()
        {
        }

        /// <summary>
        /// Header "Welcome" gives the label "Instructions: Welcome".
        /// </summary>
        public InstructionsStageInfo (string header, string instructions)
        {
            this.BuildPartialPropertyGroup ();
            StageLabel = "Instructions: " + header;
            HeaderText = header;
            InstructionsText = instructions;
        }
    }
}
