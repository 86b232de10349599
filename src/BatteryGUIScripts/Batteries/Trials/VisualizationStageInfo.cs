/*
 * Defines a stage that holds its own assessment for visualization, under a user-editable label.
 * Variable extraction and the run decision go through that assessment's StagePrecursor, and the
 * stage itself always runs. Every member other than the constructors and the label-based texts
 * dereferences AssessmentInfo, so it must be set first.
 */
using System;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using Newtonsoft.Json;

namespace Stimuli
{
    [PropertyChoiceTitle("Visualization", renderer = ChoiceRenderingModifier.None)]
    [StringFieldDisplay("StageLabel", "Stage Label", "Visualization")]
    public class VisualizationStageInfo : BatteryStageInfo
    {
        [DisplayInputField("StageLabel")]
        public string StageLabel { get; set; }

        [AppendSelection(typeof(AssessmentInfo))]
        public AssessmentInfo AssessmentInfo { get; set; }

        public override bool IsTestable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Unlike the assessment stages, this stage reports false for IsVisualizable and true for
        /// UsesStandardEditor.
        /// </summary>
        public override bool IsVisualizable
        {
            get
            {
                return false;
            }
        }

        public override bool UsesStandardEditor
        {
            get
            {
                return true;
            }
        }

        public override string DisplayStageTypeText
        { get { return "Visualization"; } }

        public override string DisplayText
        { get { return StageLabel; } }
        public override string DisplayName
        { get { return StageLabel; } }

        public VisualizationStageInfo() {}

        public VisualizationStageInfo(AssessmentInfo assessmentInfo)
        {
            // Builds a new AssessmentInfo from the source's serialized form rather than keeping
            // the passed instance.
            AssessmentInfo = new AssessmentInfo(assessmentInfo.Serialize(), false);
            this.BuildPartialPropertyGroup();
        }

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            // Extracts the assessment's variables first, then lets its StagePrecursor update the
            // same rectifier.
            AssessmentInfo.ExtractVariables(rectifier);

            AssessmentInfo.StagePrecursor.UpdateStateVarRectifier(rectifier);
        }

        public override bool CurrentValuesValid()
        {
            // Validation is not supported for this stage type, so calling this throws.
            throw new NotSupportedException();
        }

        public override bool GetShouldRun(GlobalRuntimeContext globalContext)
        {
            AssessmentInfo.StagePrecursor.GetShouldRun(globalContext);

            return true;
        }
    }
}
