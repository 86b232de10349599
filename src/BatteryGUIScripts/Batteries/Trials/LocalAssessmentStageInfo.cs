/*
 * Wraps one auditory assessment stored inside the battery stage itself, rather than one looked up
 * by name. It passes display text, variable extraction, module types and the run decision through
 * to that AssessmentInfo and its StagePrecursor. Every member except the constructors dereferences
 * AssessmentInfo, so it must be set before any of them is used.
 */
using System;
using System.Collections.Generic;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using Newtonsoft.Json;

namespace Stimuli
{
    [PropertyChoiceTitle("Local Assessment", "LocalAssessment", renderer = ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo("A Local Auditory Assessment.")]
    public class LocalAssessmentStageInfo : BatteryStageInfo
    {
        [AppendSelection(typeof(AssessmentInfo))]
        public AssessmentInfo AssessmentInfo { get; set; }

        public override string DisplayStageTypeText
        { get { return "Local Assessment"; } }

        /// <summary>
        /// Prefixes the assessment's own name, so an assessment named "Tones" is listed as "Local:
        /// Tones".
        /// </summary>
        public override string DisplayText
        { get { return "Local: " + AssessmentInfo.Name; } }
        public override string DisplayName
        { get { return AssessmentInfo.Name; } }

        public override bool IsTestable
        {
            get
            {
                return true;
            }
        }

        public override bool IsVisualizable
        {
            get
            {
                return true;
            }
        }

        public override bool UsesStandardEditor
        {
            get
            {
                return false;
            }
        }

        public LocalAssessmentStageInfo()
        {
        }

        /// <summary>
        /// Creates a fresh assessment carrying only the given name, links it back to this stage
        /// through SetParent, and then builds the partial property group.
        /// </summary>
        public LocalAssessmentStageInfo(string name)
        {
            AssessmentInfo = new AssessmentInfo
            {
                Name = name
            };
            AssessmentInfo.SetParent(this);
            this.BuildPartialPropertyGroup();
        }

        /// <summary>
        /// Adopts the given assessment instance as it is, with the same parent link and
        /// property-group build as the name constructor.
        /// </summary>
        public LocalAssessmentStageInfo(AssessmentInfo assessmentInfo)
        {
            AssessmentInfo = assessmentInfo;
            AssessmentInfo.SetParent(this);
            this.BuildPartialPropertyGroup();
        }

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {

            // The assessment's variables go into the rectifier first, and then its StagePrecursor
            // updates the same rectifier.
            AssessmentInfo.ExtractVariables(rectifier);

            AssessmentInfo.StagePrecursor.UpdateStateVarRectifier(rectifier);
        }

        public override bool CurrentValuesValid()
        {
            // Validation is not supported for this stage type, so calling this throws.
            throw new NotSupportedException();
        }

        public override void PopulateModuleTypes(ICollection<ModuleType> moduleTypes)
        {
            AssessmentInfo.PopulateModuleTypes(moduleTypes);
        }

        public override bool GetShouldRun(GlobalRuntimeContext globalContext)
        {
            // Whether the stage runs is decided entirely by the assessment's StagePrecursor.
            return AssessmentInfo.StagePrecursor.GetShouldRun(globalContext);
        }
    }
}
