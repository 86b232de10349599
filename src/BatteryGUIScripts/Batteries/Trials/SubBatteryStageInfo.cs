/*
 * Defines a stage that runs another battery, chosen by name from a dropdown of saved batteries.
 * The name is resolved through BatterySerialization each time it is needed. Validation fails when
 * no battery has that name, and otherwise defers to the base check.
 */
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using Serialization;

namespace Stimuli
{
    [PropertyChoiceTitle("SubBattery", renderer = ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo("When this battery stage would run, execute another battery.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "SubBattery")]
    [StringDropdownDisplay("BatteryName", "Battery", null, true, "GetBatteriesList", false)]
    public class SubBatteryStageInfo : GeneralBatteryStageInfo
    {
        public override string DisplayStageTypeText
        { get { return "SubBattery"; } }

        /// <summary>
        /// Both texts join label and battery name: label "SubBattery" with battery "Main" gives
        /// "SubBattery (Main)".
        /// </summary>
        public override string DisplayText
        { get { return StageLabel + " (" + BatteryName + ")"; } }

        public override string DisplayName
        { get { return StageLabel + " (" + BatteryName + ")"; } }

        /// <summary>
        /// The name of the Battery to run
        /// </summary>
        [DisplayInputField("BatteryName")]
        public string BatteryName { get; set; }

        /// <summary>
        /// Looks the battery up by name on each call and returns whatever BatterySerialization
        /// gives for that name.
        /// </summary>
        public BatteryInfo GetBattery()
        {
            return BatterySerialization.GetBattery(BatteryName);
        }

        public static List<string> GetBatteriesList()
        {
            // Supplies the dropdown options named in the class attribute.
            return BatterySerialization.GetBatteryNames().ToList();
        }

        public override bool CurrentValuesValid()
        {
            // A battery name that does not resolve makes the stage invalid before the base checks
            // run.
            if (GetBattery() == null) {
                return false;
            }
            return base.CurrentValuesValid();
        }
    }
}
