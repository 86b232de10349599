/*
 * Defines the "Pipes" game stage, which has only a stage label. It always reports valid values and
 * adds nothing to the variable rectifier.
 */
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyChoiceTitle("Pipes", "Pipes", renderer = ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo("Spatial release pipes game.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Pipes")]
    public class PipesStageInfo : GeneralBatteryStageInfo
    {
        public override string DisplayStageTypeText
        { get { return "Pipes"; } }

        public override string DisplayText
        { get { return StageLabel; } }
        public override string DisplayName
        { get { return StageLabel; } }

        public override bool CurrentValuesValid()
        {
            return true;
        }
        /// <summary>
        /// The stage reads and declares no variables, so this leaves the rectifier unchanged.
        /// </summary>
        public override void UpdateStateVarRectifier(InputRectificationContainer a){}
    }
}
