/*
 * Defines the "Space Race" game stage, which has only a stage label. It always reports valid
 * values and leaves the variable rectifier unchanged.
 */
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyChoiceTitle("Space Race", "SpaceRace", renderer = ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo("Spatial release pipes game.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Space Race")]
    public class SpaceRaceStageInfo : GeneralBatteryStageInfo
    {
        public override string DisplayStageTypeText
        { get { return "Space Race Pipes"; } }

        public override string DisplayText
        { get { return StageLabel; } }
        public override string DisplayName
        { get { return StageLabel; } }

        /// <summary>
        /// The stage has no fields beyond its label to check, so it always reports valid values.
        /// </summary>
        public override bool CurrentValuesValid()
        {
            return true;
        }
        /// <summary>
        /// The stage declares and reads no variables.
        /// </summary>
        public override void UpdateStateVarRectifier(InputRectificationContainer a) { }
    }
}
