/*
 * Defines two stages that refer to a shared assessment by name rather than holding one.
 * SharedAssessmentStageInfo runs the named assessment. AddSharedAssessmentStageInfo is an entry
 * form that picks a shared assessment, with a "Copy As Local" toggle. Both resolve the name
 * through AssessmentSerialization.GetSharedAssessment on every call. When no assessment matches
 * the name, both report invalid values, and the runnable stage falls back to running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using Serialization;

namespace Stimuli
{
    [PropertyChoiceTitle("Shared Assessment", "SharedAssessment", renderer = ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo("Run the selected Shared Assessment.")]
    [StringDropdownDisplay("AssessmentName", "Assessment Name", null, true, "GetAssessmentList", false)]
    public class SharedAssessmentStageInfo : BatteryStageInfo
    {
        /// <summary>
        /// The name of the Assessment to run
        /// </summary>
        [DisplayInputField("AssessmentName")]
        public string AssessmentName { get; set; }

        public override string DisplayStageTypeText
        { get { return "Shared Assessment"; } }

        /// <summary>
        /// Both DisplayText and DisplayName prefix the stored name, so "Tones" shows as "Shared:
        /// Tones", even when no shared assessment has that name.
        /// </summary>
        public override string DisplayText
        { get { return "Shared: " + AssessmentName; } }

        public override string DisplayName
        { get { return "Shared: " + AssessmentName; } }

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

        public SharedAssessmentStageInfo() {}

        public SharedAssessmentStageInfo(string name)
        {
            AssessmentName = name;
        }

        /// <summary>
        /// Looks the assessment up by name each time; nothing is cached.
        /// </summary>
        public AssessmentInfo GetAssessment()
        {
            return AssessmentSerialization.GetSharedAssessment(AssessmentName);
        }

        public static List<string> GetAssessmentList()
        {
            // Copies the shared assessment names into a list for the dropdown.
            return AssessmentSerialization.GetSharedAssessmentNames().ToList();
        }

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            AssessmentInfo assessmentInfo = GetAssessment();

            // When the name no longer resolves, the rectifier update is skipped.
            if (assessmentInfo != null)
            {
                assessmentInfo.ExtractVariables(rectifier);
            }

            // Fetches the assessment again and lets its StagePrecursor, if one exists, update the
            // rectifier after the variables are extracted.
            GetAssessment()?.StagePrecursor?.UpdateStateVarRectifier(rectifier);
        }

        public override bool CurrentValuesValid()
        {
            // Values are valid only while a shared assessment with the stored name exists.
            return GetAssessment() != null;
        }

        public override void PopulateModuleTypes(ICollection<ModuleType> moduleTypes)
        {
            // Adds nothing when the name does not resolve.
            GetAssessment()?.PopulateModuleTypes(moduleTypes);
        }

        public override bool GetShouldRun(GlobalRuntimeContext globalContext)
        {
            // A missing assessment or a missing StagePrecursor yields null, which the ?? turns
            // into true, so such a stage runs.
            return GetAssessment()?.StagePrecursor?.GetShouldRun(globalContext) ?? true;
        }
    }

    [PropertyChoiceTitle("Shared Assessment", "AddSharedAssessment", renderer = ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo("Run the selected Shared Assessment.")]
    [StringDropdownDisplay("AssessmentName", "Assessment Name", null, true, "GetAssessmentList", false)]
    [BoolDisplay("CopyAsLocal", "Copy As Local", false)]
    public class AddSharedAssessmentStageInfo : BatteryStageInfo
    {
        public override string DisplayStageTypeText
        { get { throw new NotSupportedException(); } }

        public override string DisplayText
        { get { throw new NotSupportedException(); } }

        public override string DisplayName
        { get { throw new NotSupportedException(); } }

        /// <summary>
        /// The name of the Assessment to run
        /// </summary>
        [DisplayInputField("AssessmentName")]
        public string AssessmentName { get; set; }

        /// <summary>
        /// Defaults to false in the editor.
        /// </summary>
        [DisplayInputField("CopyAsLocal")]
        public bool CopyAsLocal { get; set; }

        public override bool IsTestable
        {
            get
            {
                return false;
            }
        }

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
                return false;
            }
        }

        public AddSharedAssessmentStageInfo() { }

        public AddSharedAssessmentStageInfo(string name)
        {
            AssessmentName = name;
        }

        public AssessmentInfo GetAssessment()
        {
            return AssessmentSerialization.GetSharedAssessment(AssessmentName);
        }

        public static List<string> GetAssessmentList()
        {
            return AssessmentSerialization.GetSharedAssessmentNames().ToList();
        }

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            AssessmentInfo assessmentInfo = GetAssessment();

            // When the name does not resolve there is nothing to extract, and the rectifier is
            // left as it was.
            if (assessmentInfo == null)
            {
                return;
            }

            assessmentInfo.ExtractVariables(rectifier);
        }

        public override bool CurrentValuesValid()
        {
            // Valid only while the chosen name resolves to a shared assessment.
            return GetAssessment() != null;
        }

        public override bool GetShouldRun(GlobalRuntimeContext globalContext)
        {
            throw new NotSupportedException();
        }
    }
}
