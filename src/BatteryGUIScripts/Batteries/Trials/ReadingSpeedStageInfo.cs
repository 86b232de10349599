/*
 * Defines the reading-speed stage with a label, a multi-line story text and a delay in
 * milliseconds. The fields are declared through class attributes and bound to properties by field
 * id.
 */
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyChoiceTitle("EPEET: Reading Speed", "ReadingSpeed", renderer = ChoiceRenderingModifier.None)]
    [StringFieldDisplay("StageLabel", "Stage Label", "Reading Speed")]
    [MultiLineStringFieldDisplay("Story", "Story", "")]
    [IntFieldDisplay("Delay", "Delay", 250, 0, int.MaxValue, "ms")]
    public class ReadingSpeedStageInfo : GeneralBatteryStageInfo
    {
        public override string DisplayStageTypeText
        { get { return "Reading Speed"; } }

        public override string DisplayText
        { get { return StageLabel; } }
        public override string DisplayName
        { get { return StageLabel; } }

        [DisplayInputField("Story")]
        public string Story { get; set; }

        /// Display Input Field -- "full off" Delay in ms
        [DisplayInputField("Delay")]
        public int Delay { get; set; }
    }
}
