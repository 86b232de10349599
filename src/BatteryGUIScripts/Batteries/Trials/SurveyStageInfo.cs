/*
 * Defines a Likert-scale survey stage with a header, a question, and descriptions for the low and
 * high ends of the scale. The user's answer is an integer output, and ResponseVariable holds the
 * key under which that answer is published.
 */
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;

namespace Stimuli
{
    [PropertyChoiceTitle("Likert Scale Survey", "Likert", renderer = ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo("Have the user answer a Likert Scale survey question.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Likert")]
    [StringFieldDisplay("Header", "Header", "Survey")]
    [MultiLineStringFieldDisplay("Question", "Question", "")]
    [StringFieldDisplay("LowerBound", "Low Description", "")]
    [StringFieldDisplay("UpperBound", "High Description", "")]
    [StringFieldDisplay("ResponseVariable", "Response", "")]
    public class SurveyStageInfo : GeneralBatteryStageInfo
    {
        [DisplayInputField("Header")]
        public string HeaderText { get; set; }

        [DisplayInputField("Question")]
        public string QuestionText { get; set; }

        /// <summary>
        /// Caption text shown at the low end of the scale; UpperBoundText is shown at the high end.
        /// </summary>
        [DisplayInputField("LowerBound")]
        public string LowerBoundText { get; set; }

        [DisplayInputField("UpperBound")]
        public string UpperBoundText { get; set; }

        /// <summary>
        /// Output field receiving the chosen scale value as an int, published under the key held in
        /// ResponseVariable.
        /// </summary>
        [OutputField("ResponseVariable")]
        public int Response { get; set; }

        /// <summary>
        /// The editor binds this key to the same "ResponseVariable" field id as the Response
        /// output.
        /// </summary>
        [DisplayOutputFieldKey("ResponseVariable")]
        public string ResponseVariable { get; set; }

        public override string DisplayStageTypeText
        { get { return "Survey"; } }

        public override string DisplayText
        { get { return StageLabel; } }

        public override string DisplayName
        { get { return StageLabel; } }
    }
}
