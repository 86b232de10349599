// The battery stage that runs the dogs and monkeys task (DogsAndMonkeysEngine).
using RALNOFEN.Parameters;

namespace Stimuli
{
    /// <summary>
    /// Each display attribute's key is matched by a DisplayInputField with the same key. ShowScore
    /// binds to ShowEndingScore, so there the key and the property name differ. For each
    /// IntFieldDisplay the two numbers are the default and the lower limit.
    /// </summary>
    [PropertyChoiceTitle ("Cognitive: Dogs and Monkeys", "DogsAndMonkeys", renderer = ChoiceRenderingModifier.None)]
    [StringFieldDisplay ("StageLabel", "Stage Label", "Dogs & Monkeys")]
    [IntFieldDisplay ("NumPracticeRoundsEachSide", "Practice Rounds Each Side", 4, 0)]
    [IntFieldDisplay ("NumPracticeMinCorrect", "Practice Minimum Correct", 6, 0)]
    [IntFieldDisplay ("NumTrainingRoundsEachSide", "Training Rounds Each Side", 10, 0)]
    [IntFieldDisplay ("NumMixedPracticeLeftTargetRounds", "Mixed Practice Left Target Rounds", 2, 0)]
    [IntFieldDisplay ("NumMixedPracticeRightTargetRounds", "Mixed Practice Right Target Rounds", 2, 0)]
    [IntFieldDisplay ("NumMixedPracticeLeftNonTargetRounds", "Mixed Practice Left Non-Target Rounds", 2, 0)]
    [IntFieldDisplay ("NumMixedPracticeRightNonTargetRounds", "Mixed Practice Right Non-Target Rounds", 2, 0)]
    [IntFieldDisplay ("NumMixedPracticeMinCorrect", "Mixed Practice Minimum Correct", 6, 0)]
    [IntFieldDisplay ("NumMixedLeftTargetRounds", "Mixed Left Target Rounds", 8, 0)]
    [IntFieldDisplay ("NumMixedRightTargetRounds", "Mixed Right Target Rounds", 8, 0)]
    [IntFieldDisplay ("NumMixedLeftNonTargetRounds", "Mixed Left Non-Target Rounds", 8, 0)]
    [IntFieldDisplay ("NumMixedRightNonTargetRounds", "Mixed Right Non-Target Rounds", 8, 0)]
    [BoolDisplay ("ShowScore", "Show Ending Score", false)]
    public class DogsAndMonkeysStageInfo : GeneralBatteryStageInfo
    {
        /// <summary>
        /// Defaults to 4, and may be 0.
        /// </summary>
        [DisplayInputField ("NumPracticeRoundsEachSide")]
        public int NumPracticeRoundsEachSide { get; set; }

        /// <summary>
        /// Defaults to 6.
        /// </summary>
        [DisplayInputField ("NumPracticeMinCorrect")]
        public int NumPracticeMinCorrect { get; set; }

        /// <summary>
        /// Defaults to 10 rounds each side.
        /// </summary>
        [DisplayInputField ("NumTrainingRoundsEachSide")]
        public int NumTrainingRoundsEachSide { get; set; }

        /// <summary>
        /// The four mixed practice counts default to 2 each, 8 rounds in all, while
        /// NumMixedPracticeMinCorrect defaults to 6.
        /// </summary>
        [DisplayInputField ("NumMixedPracticeLeftTargetRounds")]
        public int NumMixedPracticeLeftTargetRounds { get; set; }

        [DisplayInputField ("NumMixedPracticeRightTargetRounds")]
        public int NumMixedPracticeRightTargetRounds { get; set; }

        [DisplayInputField ("NumMixedPracticeLeftNonTargetRounds")]
        public int NumMixedPracticeLeftNonTargetRounds { get; set; }

        [DisplayInputField ("NumMixedPracticeRightNonTargetRounds")]
        public int NumMixedPracticeRightNonTargetRounds { get; set; }

        [DisplayInputField ("NumMixedPracticeMinCorrect")]
        public int NumMixedPracticeMinCorrect { get; set; }

        /// <summary>
        /// The four mixed counts default to 8 each, 32 rounds in all.
        /// </summary>
        [DisplayInputField ("NumMixedLeftTargetRounds")]
        public int NumMixedLeftTargetRounds { get; set; }

        [DisplayInputField ("NumMixedRightTargetRounds")]
        public int NumMixedRightTargetRounds { get; set; }

        [DisplayInputField ("NumMixedLeftNonTargetRounds")]
        public int NumMixedLeftNonTargetRounds { get; set; }

        [DisplayInputField ("NumMixedRightNonTargetRounds")]
        public int NumMixedRightNonTargetRounds { get; set; }

        /// <summary>
        /// Bound to the ShowScore key, which defaults to false.
        /// </summary>
        [DisplayInputField ("ShowScore")]
        public bool ShowEndingScore { get; set; }

        /// <summary>
        /// A fixed type name, whatever the stage is labelled.
        /// </summary>
        public override string DisplayStageTypeText => "Dogs & Monkeys";

        /// <summary>
        /// Both DisplayText and DisplayName show StageLabel, whose default is "Dogs &amp; Monkeys".
        /// </summary>
        public override string DisplayText => StageLabel;

        public override string DisplayName => StageLabel;
    }
}
