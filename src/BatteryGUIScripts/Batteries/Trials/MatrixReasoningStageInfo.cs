/*
 * Declares the matrix-reasoning cognitive stage and the editor fields it offers: a stage label,
 * tutorial and ending-score toggles, and a form number. The class attributes define each field's
 * id, caption and default. Each value property is bound to its field id with DisplayInputField,
 * and a paired string property is bound to the same id with DisplayInputFieldKey.
 */
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyChoiceTitle("Cognitive: Matrix Reasoning", "MatrixReasoning", renderer = ChoiceRenderingModifier.None)]
    [StringFieldDisplay("StageLabel", "Stage Label", "Matrix Reasoning")]
    [BoolDisplay("ShowTutorial", "Show Tutorial", true)]
    [BoolDisplay("ShowScore", "Show Ending Score", false)]
    [IntFieldDisplay("FormNumber", "Form Number", 0, 0, 1)]
    public class MatrixReasoningStageInfo : GeneralBatteryStageInfo
    {
        public override string DisplayStageTypeText
        { get { return "UCMRT"; } }

        /// <summary>
        /// The list text and the name both show the user-editable StageLabel, which defaults to
        /// "Matrix Reasoning".
        /// </summary>
        public override string DisplayText
        { get { return StageLabel; } }
        public override string DisplayName
        { get { return StageLabel; } }

        [DisplayInputField("ShowTutorial")]
        public bool ShowTutorial { get; set; }

        /// <summary>
        /// Holds the key for the ShowTutorial field, alongside the bool value in ShowTutorial.
        /// </summary>
        [DisplayInputFieldKey("ShowTutorial")]
        public string ShowTutorialKey { get; set; }

        [DisplayInputField("ShowScore")]
        public bool ShowEndingScore { get; set; }

        [DisplayInputFieldKey("ShowScore")]
        public string ShowEndingScoreKey { get; set; }


        [DisplayInputField("FormNumber")]
        public int FormNumber { get; set; }

        [DisplayInputFieldKey("FormNumber")]
        public string FormNumberKey { get; set; }
    }
}
