// The battery stage that adds to the progress variable of the progress configuration.
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyChoiceTitle ("Global: Increment Progress", "IncrementProgress")]
    [PropertyChoiceInfo ("Add to the progress variable set by the Progress Options configuration.")]
    [StringFieldDisplay ("StageLabel", "Stage Label", "Increment Progress")]
    [DoubleFieldDisplay ("IncrementBy", "Increment By", 1D)]
    public class IncrementProgressStageInfo : GeneralBatteryStageInfo
    {
        [DisplayInputField ("IncrementBy")]
        public double IncrementBy { get; set; }

        public override string DisplayStageTypeText => "Increment Progress";

        /// <summary>
        /// With the defaults this reads "Increment Progress (+1)". The double prints in the current
        /// culture's format, so 0.5 may show as "0.5" or "0,5".
        /// </summary>
        public override string DisplayText => StageLabel + " (+" + IncrementBy + ")";

        /// <summary>
        /// The name shown is this same text, amount included.
        /// </summary>
        public override string DisplayName => DisplayText;

        public override bool IsTestable => false;
    }
}
