/*
 * Defines a stage that shows the user a header, a body text and a list of labelled values, each
 * named by a variable key. Validation requires every element to have both a key and a label before
 * the base check runs. The rectifier step marks each element key as a variable the stage needs,
 * and then lets StagePrecursor add its own requirements.
 */
using System;
using System.Collections.Generic;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;

namespace Stimuli
{
    [PropertyChoiceTitle("Report", renderer = ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo("Display some values to the user.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Report")]
    [StringFieldDisplay("Header", "Header", "Report")]
    [MultiLineStringFieldDisplay("Body", "Body", "")]
    public class ReportStageInfo : GeneralBatteryStageInfo
    {
        public override string DisplayStageTypeText
        { get { return "Report"; } }

        public override string DisplayText
        { get { return StageLabel; } }
        public override string DisplayName
        { get { return StageLabel; } }

        [DisplayInputField("Header")]
        public string HeaderText { get; set; }

        [DisplayInputField("Body")]
        public string BodyText { get; set; }

        /// <summary>
        /// Each list entry is a ReportStageElement; the editor adds new entries of that type.
        /// </summary>
        [PropertyGroupList("Elements", true)]
        [AppendAddition(typeof(ReportStageElement))]
        public List<ReportStageElement> Elements { get; set; }

        public override bool CurrentValuesValid()
        {
            // Returns false at the first element whose key or label is null or empty, so the base
            // validation runs only when all elements pass.
            foreach (ReportStageElement element in Elements)
            {
                if (string.IsNullOrEmpty(element.Key))
                {
                    return false;
                }
                else if (string.IsNullOrEmpty(element.LabelText))
                {
                    return false;
                }
            }

            return base.CurrentValuesValid();
        }

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            // Adds each element key to unsatisfiedVariables once, so two elements reporting the
            // same key "score" leave a single entry.
            foreach (ReportStageElement element in Elements)
            {
                if (!rectifier.unsatisfiedVariables.Contains(element.Key))
                {
                    rectifier.unsatisfiedVariables.Add(element.Key);
                }
            }
            // StagePrecursor updates the rectifier after the element keys have been added.
            StagePrecursor.UpdateStateVarRectifier(rectifier);
        }
    }

    /// <summary>
    /// One reported value: LabelText is shown as the item title, and Key names the output variable
    /// whose value is displayed.
    /// </summary>
    [PropertyGroupTitle("Report Stage Element")]
    [PropertyChoiceTitle("Report Value", renderer = ChoiceRenderingModifier.None)]
    [StringFieldDisplay("Key", "Key", "")]
    public class ReportStageElement : CommonPropertyGroup
    {
        [PropertyGroupItemTitle("ItemTitle")]
        public string LabelText { get; set; }

        [DisplayOutputFieldKey("Key")]
        public string Key { get; set; }

        /// <summary>
        /// Defaults to string; nothing shown in this class changes it.
        /// </summary>
        public Type type = typeof(string);
    }
}
