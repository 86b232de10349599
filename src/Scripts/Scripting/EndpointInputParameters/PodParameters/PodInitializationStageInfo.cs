// The battery stage that connects the pod before the stages that use it (PodInitializationPanelUI).
using RALNOFEN.Parameters;

namespace Stimuli.Pod
{
    [PropertyChoiceTitle ("Global: Pod Initialization", "PodInitialization", renderer = ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo ("Connect to the pod, if it is not connected yet.")]
    [StringFieldDisplay ("StageLabel", "Stage Label", "Pod Initialization")]
    [BoolDisplay ("RequirePod", "Abort Battery Without Pod", true)]
    public class PodInitializationStageInfo : GeneralBatteryStageInfo
    {
        /// <summary>
        /// The editor shows this as "Abort Battery Without Pod", ticked by default; this class only
        /// stores it.
        /// </summary>
        [DisplayInputField ("RequirePod")]
        public bool RequirePod { get; set; }

        public override string DisplayStageTypeText => "Pod Initialization";

        /// <summary>
        /// Only the label is shown, unlike Increment Progress, which adds its amount.
        /// </summary>
        public override string DisplayText => StageLabel;

        public override string DisplayName => StageLabel;

        /// <summary>
        /// This switches off the testable flag that GeneralBatteryStageInfo turns on.
        /// </summary>
        public override bool IsTestable => false;
    }
}
