// The battery stage that asks the user for the values of battery variables (InputPanelUI).
using System;
using System.Collections.Generic;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;

namespace Stimuli
{
    /// <summary>
    /// Stage listing battery variables for the user to enter. It also records them as set for the
    /// stages that follow.
    /// </summary>
    [PropertyChoiceTitle ("Input", renderer = ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo ("Ask the user to enter some values.")]
    [StringFieldDisplay ("StageLabel", "Stage Label", "Input")]
    [StringFieldDisplay ("Header", "Header", "Input")]
    [MultiLineStringFieldDisplay ("Body", "Body", "")]
    public class InputStageInfo : GeneralBatteryStageInfo
    {
        [DisplayInputField ("Header")]
        public string HeaderText { get; set; }

        [DisplayInputField ("Body")]
        public string BodyText { get; set; }

        [PropertyGroupList ("Elements", true)]
        [AppendAddition (typeof (InputStageElement))]
        public List<InputStageElement> Elements { get; set; }

        public override string DisplayStageTypeText => "Input";

        public override string DisplayText => StageLabel;

        public override string DisplayName => StageLabel;

        public InputStageInfo ()
        {
        }

        /// <summary>
        /// Header "Age" gives the label "Input: Age".
        /// </summary>
        public InputStageInfo (string header, string body)
        {
            this.BuildPartialPropertyGroup ();
            StageLabel = "Input: " + header;
            HeaderText = header;
            BodyText = body;
        }

        // Asks for every variable that no earlier stage sets
        public void HandleUnsatisfiedVariables (InputRectificationContainer rectifier)
        {
            // Adds one element per unsatisfied key, labelled with the key itself. Its type comes
            // from typeMapping, or is string when the key is unmapped.
            foreach (string key in rectifier.unsatisfiedVariables) {
                Elements.Add (new InputStageElement {
                    Key = key,
                    LabelText = key,
                    type = rectifier.typeMapping.TryGetValue (key, out KeyInfo info) ? info.valueType : typeof (string)
                });
            }
        }

        /// <summary>
        /// Any element without a key or label makes the stage invalid before the base checks run.
        /// </summary>
        public override bool CurrentValuesValid ()
        {
            foreach (InputStageElement element in Elements) {
                if (string.IsNullOrEmpty (element.Key) || string.IsNullOrEmpty (element.LabelText)) {
                    return false;
                }
            }
            return base.CurrentValuesValid ();
        }

        public override void UpdateStateVarRectifier (InputRectificationContainer rectifier)
        {
            // The entered values satisfy the later stages
            foreach (InputStageElement element in Elements) {
                // Later stages no longer see this key as unsatisfied.
                rectifier.unsatisfiedVariables.Remove (element.Key);
                // A type already mapped for the key is kept, so the first mapping wins.
                if (!rectifier.typeMapping.ContainsKey (element.Key)) {
                    rectifier.typeMapping.Add (element.Key, new KeyInfo (element.Key, element.type));
                }
            }
            base.UpdateStateVarRectifier (rectifier);
        }
    }

    [PropertyGroupTitle ("Input Stage Element")]
    [PropertyChoiceTitle ("Input Value", renderer = ChoiceRenderingModifier.None)]
    [StringFieldDisplay ("Key", "Key", "")]
    public class InputStageElement : CommonPropertyGroup
    {
        [PropertyGroupItemTitle ("ItemTitle")]
        public string LabelText { get; set; }

        [DisplayOutputFieldKey ("Key")]
        public string Key { get; set; }

        /// <summary>
        /// Not a displayed field; it defaults to string unless HandleUnsatisfiedVariables sets it.
        /// </summary>
        public Type type = typeof (string);
    }
}
