// The battery stage that runs the Corsi blocks task (NeoCorsiBlocksEngine), and its algorithms.
using System.Collections.Generic;
using Cognitive.CorsiBlocks;
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyChoiceTitle ("Cognitive: Corsi Blocks", "CorsiBlocks", renderer = ChoiceRenderingModifier.None)]
    [StringFieldDisplay ("StageLabel", "Stage Label", "Corsi Blocks")]
    [EnumDropdownDisplay ("CorsiMode", "Mode", 0, "GetCorsiModes")]
    [EnumDropdownDisplay ("CorsiStimulusType", "Stimulus Type", 0, "GetCorsiStimulusTypes")]
    [EnumDropdownDisplay ("CorsiTask", "Task", 0, "GetCorsiTasks")]
    [IntFieldDisplay ("MinSequenceLength", "Minimum Sequence Length", 2, 1, 9)]
    [IntFieldDisplay ("MaxSequenceLength", "Maximum Sequence Length", 9, 1, 9)]
    [BoolDisplay ("ShowScore", "Show Ending Score", false)]
    public class CorsiBlocksStageInfo : GeneralBatteryStageInfo
    {
        /// <summary>
        /// The key must match the EnumDropdownDisplay key on the class, and that attribute's last
        /// argument names the static method below that lists the choices, so renaming either side
        /// breaks the link.
        /// </summary>
        [DisplayInputField ("CorsiMode")]
        public CorsiMode CorsiMode { get; set; }

        [DisplayInputField ("CorsiStimulusType")]
        public CorsiStimulusType CorsiStimulusType { get; set; }

        [DisplayInputField ("CorsiTask")]
        public CorsiTask CorsiTask { get; set; }

        /// <summary>
        /// Only the two listed classes are offered for this property, and both implement
        /// ICorsiBlocksAlgorithm.
        /// </summary>
        [AppendSelection (typeof (CorsiBlocksStandardAlgorithm), typeof (CorsiBlocksLivesAlgorithm))]
        public ICorsiBlocksAlgorithm Algorithm { get; set; }

        [DisplayInputField ("MinSequenceLength")]
        public int MinSequenceLength { get; set; }

        /// <summary>
        /// Set independently of MinSequenceLength; this class does not compare the two.
        /// </summary>
        [DisplayInputField ("MaxSequenceLength")]
        public int MaxSequenceLength { get; set; }

        [DisplayInputField ("ShowScore")]
        public bool ShowScore { get; set; }

        public override string DisplayStageTypeText => "Corsi Blocks";

        /// <summary>
        /// DisplayText and DisplayName both return the label the user typed.
        /// </summary>
        public override string DisplayText => StageLabel;

        public override string DisplayName => StageLabel;

        /// <summary>
        /// Each entry pairs the enum's int value with its shown text, so the dropdown stores the
        /// int and the order here is the order shown.
        /// </summary>
        public static List<ValueNamePair> GetCorsiModes () => new List<ValueNamePair> {
            new ValueNamePair ((int)CorsiMode.Full, "Full"),
            new ValueNamePair ((int)CorsiMode.Basic, "Basic"),
            new ValueNamePair ((int)CorsiMode.BasicBackwards, "Basic Backwards")
        };

        public static List<ValueNamePair> GetCorsiStimulusTypes () => new List<ValueNamePair> {
            new ValueNamePair ((int)CorsiStimulusType.Blocks, "Blocks"),
            new ValueNamePair ((int)CorsiStimulusType.Gophers, "Gophers"),
            new ValueNamePair ((int)CorsiStimulusType.DogsAndMonkeys, "Dogs and Monkeys"),
            new ValueNamePair ((int)CorsiStimulusType.DogsAndGophers, "Dogs and Gophers")
        };

        public static List<ValueNamePair> GetCorsiTasks () => new List<ValueNamePair> {
            new ValueNamePair ((int)CorsiTask.SimpleCorsi, "Simple"),
            new ValueNamePair ((int)CorsiTask.ComplexCorsi, "Complex"),
            new ValueNamePair ((int)CorsiTask.SequencingCorsi, "Sequencing")
        };
    }

    /// <summary>
    /// The interface has no members; it only marks the classes that can fill Algorithm.
    /// </summary>
    [PropertyGroupTitle ("Algorithm", "Algorithm")]
    [PropertyGroupInfo ("How the sequence length advances and when the task ends.")]
    public interface ICorsiBlocksAlgorithm : IPropertyGroup
    {
    }

    /// <summary>
    /// Shown in the editor as "Correct Sequences To Advance".
    /// </summary>
    [PropertyChoiceTitle ("Standard", "Standard")]
    [IntFieldDisplay ("SequenceLengthThreshold", "Correct Sequences To Advance", 2, 1)]
    public class CorsiBlocksStandardAlgorithm : CommonPropertyGroup, ICorsiBlocksAlgorithm
    {
        [DisplayInputField ("SequenceLengthThreshold")]
        public int SequenceLengthThreshold { get; set; }
    }

    /// <summary>
    /// Shown in the editor as "Lives".
    /// </summary>
    [PropertyChoiceTitle ("Lives", "Lives")]
    [IntFieldDisplay ("MaxLives", "Lives", 2, 1)]
    public class CorsiBlocksLivesAlgorithm : CommonPropertyGroup, ICorsiBlocksAlgorithm
    {
        [DisplayInputField ("MaxLives")]
        public int MaxLives { get; set; }
    }
}
