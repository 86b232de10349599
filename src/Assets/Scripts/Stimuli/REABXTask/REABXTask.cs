/*
 * Configures an RE-ABX task as a settings object read by the running task through IREABXTask. Most
 * members pass stored values through unchanged. The two interval settings are converted from
 * milliseconds to seconds, while targets per block and swipe direction are asked of a selectable
 * fixed or random strategy on each read. Each property is bound by its display key, not its name,
 * so renaming a property does not break the binding, but changing a key in a DisplayInputField
 * must be matched in the class attributes.
 */
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Parameters.Algorithms.SimpleStaircase;
using RALNOFEN.Parameters.Algorithms.StagedStaircase;
using RALNOFEN.Parameters.Algorithms.FixedPresentation;
using RALNOFEN.Parameters.Algorithms.Progressive;
using RALNOFEN.Parameters.Algorithms.ConstantStimulus;
using RALNOFEN.Parameters.Algorithms.AdaptiveScan;
using RALNOFEN.Parameters.Algorithms.Scripted;
using System.Collections.Generic;

namespace Stimuli.REABXTask
{
    /// <summary>
    /// The defaults give 10 intervals per block and a threshold of 8 correct responses. Each value
    /// is range-checked on its own by its attribute, so nothing here relates the threshold to the
    /// block size.
    /// </summary>
    [PropertyChoiceTitle("RE-ABX Task", "REABX")]
    [IntFieldDisplay("TrialsPerBlock", "Intervals Per Block", 10, 1, 10000, "intervals"),
     IntFieldDisplay("CorrectTrialThreshold", "Block Correct Response Threshold", 8, 1, 10000, "correct responses"),
     DoubleFieldDisplay("InterstimInterval", "Interstimulus Interval", 250.0, 0.0, 10000.0, "ms"),
     DoubleFieldDisplay("MinStimInterval", "Minimum Stimulus Interval", 500.0, 0.0, 10000.0, "ms"),
     StringFieldDisplay("TargetLabel", "Target Cue Label", "Target Reference"),
     StringFieldDisplay("StandardLabel", "Standard Cue Label", "Standard Reference"),
     StringFieldDisplay("StimLabel", "Stimulus Label", "Stimulus"),
     StringFieldDisplay("TargetBody", "Target Cue Body", ""),
     StringFieldDisplay("StandardBody", "Standard Cue Body", ""),
     StringFieldDisplay("StimBody", "Stimulus Body", ""),
     EnumDropdownDisplay("ShowTargetCue", "Target Cue Frequency", 0, "PrecursorDisplayChoices"),
     EnumDropdownDisplay("ShowStandardCue", "Standard Cue Frequency", 0, "PrecursorDisplayChoices"),
     BoolDisplay("AllowTargetCueReplay", "Allow Target Cue Replaying", true),
     BoolDisplay("AllowStandardCueReplay", "Allow Standard Cue Replaying", true),
     BoolDisplay("AllowStimReplay", "Allow Stimulus Replaying", true)]
    public class REABX : StimulusPropertyGroup, ITaskConfiguration, IREABXTask
    {
        [DisplayInputField("TrialsPerBlock")] public int TrialsPerBlock { get; set; }

        [AppendSelection(typeof(FixedTargetsPerBlock), typeof(RovingTargetsPerBlock))] public ITargetsPerBlock TargetsPerBlock { get; set; }

        [DisplayInputField("CorrectTrialThreshold")] public int CorrectTrialThreshold {get; set;}

        /// <summary>
        /// Bound through the key "InterstimInterval" and entered in milliseconds, with a default of
        /// 250.
        /// </summary>
        [DisplayInputField("InterstimInterval")] public double InterStimulusInterval { get; set; }

        /// <summary>
        /// Bound through the key "MinStimInterval" and entered in milliseconds, with a default of
        /// 500.
        /// </summary>
        [DisplayInputField("MinStimInterval")] public double MinimumStimulusInterval { get; set; }

        [AppendSelection(typeof(FixedSwipeDirection), typeof(RandomSwipeDirection))] public ISwipeTargetDirection SwipeDirection { get; set; }

        [DisplayInputField("TargetLabel")] public string TargetLabel {get;set;}

        [DisplayInputField("StandardLabel")] public string StandardLabel { get; set; }

        [DisplayInputField("StimLabel")] public string StimulusLabel {get;set;}

        [DisplayInputField("TargetBody")] public string TargetBody {get;set;}

        [DisplayInputField("StandardBody")] public string StandardBody { get; set; }

        [DisplayInputField("StimBody")] public string StimulusBody {get;set;}

        [DisplayInputField("ShowTargetCue")] public PrecursorDisplay ShowTargetCue { get; set; }

        [DisplayInputField("ShowStandardCue")] public PrecursorDisplay ShowStandardCue { get; set; }

        [DisplayInputField("AllowTargetCueReplay")] public bool AllowTargetCueReplay { get; set; }

        [DisplayInputField("AllowStandardCueReplay")] public bool AllowStandardCueReplay { get; set; }

        [DisplayInputField("AllowStimReplay")] public bool AllowStimReplay { get; set; }

        /// <summary>
        /// Lists the adaptive and fixed algorithms the task can offer, and the selected one is
        /// returned by both GetAlgorithm members.
        /// </summary>
        [AppendSelection(typeof(SimpleStaircaseAlgorithm),
                         typeof(StagedStaircaseAlgorithm),
                         typeof(FixedPresentationAlgorithm),
                         typeof(ProgressiveAlgorithm),
                         typeof(ConstantStimulusAlgorithm),
                         typeof(AdaptiveScanAlgorithm),
                         typeof(ScriptedAlgorithm))]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }

        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType.REABX;
        }

        IAlgorithm ITaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }

        double IREABXTask.InterStimulusInterval
        {
            // With the default of 250 ms, this returns 0.25.
            get { return 0.001 * InterStimulusInterval; } // ms => s
        }

        double IREABXTask.MinimumStimulusInterval
        {
            // With the default of 500 ms, this returns 0.5.
            get{return 0.001 * MinimumStimulusInterval;} // ms => s
        }

        int IREABXTask.TrialsPerBlock
        {
            get { return TrialsPerBlock; }
        }

        int IREABXTask.TargetsPerBlock
        {
            // The strategy is called on every read, so a roving choice can give a different count
            // each time.
            get { return TargetsPerBlock.GetTargetsPerBlock(); }
        }

        int IREABXTask.CorrectTrialThreshold
        {
            get { return CorrectTrialThreshold; }
        }

        string IREABXTask.TargetLabel
        {
            get { return TargetLabel; }
        }

        string IREABXTask.StandardLabel
        {
            get { return StandardLabel; }
        }

        string IREABXTask.StimulusLabel
        {
            get { return StimulusLabel; }
        }

        string IREABXTask.TargetBody
        {
            get { return TargetBody; }
        }

        string IREABXTask.StandardBody
        {
            get { return StandardBody; }
        }

        string IREABXTask.StimulusBody
        {
            get { return StimulusBody; }
        }

        PrecursorDisplay IREABXTask.ShowTargetCue
        {
            get {return ShowTargetCue;}
        }

        PrecursorDisplay IREABXTask.ShowStandardCue
        {
            get { return ShowStandardCue; }
        }

        bool IREABXTask.AllowStandardCueReplay
        {
            get { return AllowStandardCueReplay; }
        }

        bool IREABXTask.AllowTargetCueReplay
        {
            get { return AllowTargetCueReplay; }
        }

        bool IREABXTask.AllowStimReplay
        {
            get { return AllowStimReplay; }
        }

        SwipeTargetDirection IREABXTask.SwipeTargetDirection
        {
            // The strategy is called on every read, so a random choice can give a different
            // direction each time.
            get { return SwipeDirection.GetTargetSwipeDirection(); }
        }

        IBinaryOutcomeAlgorithm IREABXTask.GetAlgorithm()
        {
            return Algorithm;
        }

        /// <summary>
        /// Both cue-frequency dropdowns find this method by name and start on value 0, so each cue
        /// defaults to being shown every block.
        /// </summary>
        public static List<ValueNamePair> PrecursorDisplayChoices()
        {
            return new List<ValueNamePair>
        {
            new ValueNamePair(0, "Every Block"),
            new ValueNamePair(1, "First Block Only"),
            new ValueNamePair(2, "Never")
        };
        }
    }
}
