/*
 * Describes the editor choice for adding a new auditory assessment, with a name field and an "Add
 * As Local" toggle defaulting to true. It is only a form for entering values, so its display text,
 * run decision and rectifier members throw NotSupportedException. CurrentValuesValid is the one
 * member with logic: it checks the entered name.
 */
using System;
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyChoiceTitle("New Auditory Assessment", renderer = ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo("Add a new Auditory Assessment.")]
    [StringFieldDisplay("AssessmentName", "Assessment Name", "")]
    [BoolDisplay("AddAsLocal", "Add As Local", true)]
    public class NewAssessmentStageInfo : BatteryStageInfo
    {
        public override string DisplayStageTypeText
        { get { throw new NotSupportedException(); } }

        public override string DisplayText
        { get { throw new NotSupportedException(); } }
        public override string DisplayName
        { get { throw new NotSupportedException(); } }

        /// <summary>
        /// The name to give to the newly defined Assessment
        /// </summary>
        [DisplayInputField("AssessmentName")]
        public string AssessmentName { get; set; }

        /// <summary>
        /// When true the new assessment is added locally, and the validity check then skips the
        /// test for an existing name.
        /// </summary>
        [DisplayInputField("AddAsLocal")]
        public bool AddAsLocal { get; set; }

        /// <summary>
        /// The stage can neither be tested nor visualized, and it does not use the standard editor.
        /// </summary>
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

        public override bool CurrentValuesValid()
        {
            // An empty or null name is rejected whatever the toggle says.
            if (string.IsNullOrEmpty(AssessmentName))
            {
                return false;
            }
            else if (!AddAsLocal && Serialization.AssessmentSerialization.HasAssessment(AssessmentName))
            {
                return false;
            }

            return true;
        }

        public override bool GetShouldRun(RALNOFEN.Scripting.GlobalRuntimeContext globalContext)
        {
            throw new NotSupportedException();
        }

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            throw new NotSupportedException();
        }
    }
}
