/*
 * Defines five selectable task configurations: CRM grid, CRM pipes, four-interval, four-interval
 * discrimination and three-interval. Each reports its TaskType and hands out one chosen
 * binary-outcome algorithm through both ITaskConfiguration and its task-specific interface. The
 * interval tasks keep their timing fields in milliseconds for entry and convert them to seconds in
 * the IIntervalTaskParameters getters. The intertrial interval comes from a selected fixed or
 * roving object and is passed on without conversion.
 */
using UnityEngine;
using System.Collections.Generic;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.UI;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Parameters.Algorithms.SimpleStaircase;
using RALNOFEN.Parameters.Algorithms.Progressive;

namespace Stimuli
{
    /// <summary>
    /// The display keys such as "Interruptable" link each BoolDisplay to its property through
    /// DisplayInputField, so the key strings must match each other exactly; the property name
    /// itself can differ.
    /// </summary>
    [PropertyChoiceTitle("CRM Grid", "CRM Grid", ChoiceRenderingModifier.Default)]
    [BoolDisplay("Interruptable", "Interruptible", false)]
    [BoolDisplay("AutoAdvance", "Auto Advance", true)]
    public class CRMGrid : StimulusPropertyGroup, ITaskConfiguration, ICRMGridTask
    {
        [DisplayInputField("Interruptable")]
        public bool Interruptible { get; set; }
        [DisplayInputField("AutoAdvance")]
        public bool AutoAdvance { get; set; }
        /// <summary>
        /// Stays null until one of the two types is selected; reading InterTrialInterval through
        /// ICRMGridTask before then throws NullReferenceException.
        /// </summary>
        [AppendSelection(typeof(FixedIntertrialInterval),
                            typeof(RovingIntertrialInterval))]
        public IIntertrialInterval IntertrialInterval { get; set; }
        /// <summary>
        /// The types offered for the algorithm. In this class and in CRMPipes and FourInterval,
        /// SimpleStaircaseAlgorithm comes first; in the two classes further down,
        /// FixedPresentationAlgorithm comes first.
        /// </summary>
        [AppendSelection(
            typeof(SimpleStaircaseAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.StagedStaircase.StagedStaircaseAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.FixedPresentation.FixedPresentationAlgorithm),
            typeof(ProgressiveAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.ConstantStimulus.ConstantStimulusAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.AdaptiveScan.AdaptiveScanAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.Scripted.ScriptedAlgorithm)
        )]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }

        /// <summary>
        /// The task type is constant per class, so choosing this configuration is what selects the
        /// CRM grid task.
        /// </summary>
        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType.CRMGrid;
        }

        /// <summary>
        /// Both interfaces return the same Algorithm instance, so any state the algorithm keeps is
        /// shared between callers of either interface.
        /// </summary>
        IAlgorithm ITaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }

        /// <summary>
        /// The explicit interface members read the public properties at call time, so later edits
        /// to the settings are visible through ICRMGridTask.
        /// </summary>
        bool ICRMGridTask.Interruptible
        {
            get
            {
                return Interruptible;
            }
        }

        bool ICRMGridTask.AutoAdvance
        {
            get
            {
                return AutoAdvance;
            }
        }

        /// <summary>
        /// The selected interval's GetDuration result is returned as is; unlike the interval-task
        /// fields below, no millisecond conversion happens in this class.
        /// </summary>
        double ICRMGridTask.InterTrialInterval
        {
            get
            {
                return IntertrialInterval.GetDuration();
            }
        }

        IBinaryOutcomeAlgorithm ICRMGridTask.GetAlgorithm()
        {
            return Algorithm;
        }
    }

    /// <summary>
    /// CRMPipes has only an algorithm setting; it carries no flags or timing of its own.
    /// </summary>
    [PropertyChoiceTitle("CRM Pipes", "Three Intervals, Sequential Presentation", ChoiceRenderingModifier.Default)]
    public class CRMPipes : StimulusPropertyGroup, ITaskConfiguration, ICRMPipesTask
    {
        [AppendSelection(
            typeof(SimpleStaircaseAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.StagedStaircase.StagedStaircaseAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.FixedPresentation.FixedPresentationAlgorithm),
            typeof(ProgressiveAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.ConstantStimulus.ConstantStimulusAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.AdaptiveScan.AdaptiveScanAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.Scripted.ScriptedAlgorithm)
        )]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }

        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType.CRMPipes;
        }

        IAlgorithm ITaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }

        /// <summary>
        /// The same instance as the ITaskConfiguration result, so both views share state.
        /// </summary>
        IBinaryOutcomeAlgorithm ICRMPipesTask.GetAlgorithm()
        {
            return Algorithm;
        }
    }

    /// <summary>
    /// Defaults of 250 ms between stimuli, 500 ms minimum stimulus interval and 250 ms of feedback,
    /// with Sterile as the default style; this is the only interval task whose style can be chosen.
    /// </summary>
    [PropertyChoiceTitle("Four Interval", "Four Intervals, Two Alternatives", ChoiceRenderingModifier.Default)]
    [DoubleFieldDisplay("InterstimInterval", "Interstimulus Interval", 250, 0, 10000, "ms")]
    [DoubleFieldDisplay("MinStimInterval", "Minimum Stimulus Interval", 500, 0, 10000, "ms")]
    [DoubleFieldDisplay("FeedbackDuration", "Feedback Duration", 250, 0, 10000, "ms")]
    [EnumDropdownDisplay("Style", "Style", (int)IntervalStyle.Sterile, "GetStyleChoices")]
    public class FourInterval : StimulusPropertyGroup, ITaskConfiguration, IIntervalTaskParameters
    {
        // durations stored in milliseconds
        [DisplayInputField("InterstimInterval")]
        public double InterStimulusInterval { get; set; }
        [DisplayInputField("MinStimInterval")]
        public double MinimumStimulusInterval { get; set; }
        [DisplayInputField("FeedbackDuration")]
        public double FeedbackDuration { get; set; }
        /// <summary>
        /// Selected from GetStyleChoices; the other two interval classes always report Sterile
        /// instead.
        /// </summary>
        [DisplayInputField("Style")]
        public IntervalStyle IntervalStyle { get; set; }
        [AppendSelection(typeof(FixedIntertrialInterval),
                            typeof(RovingIntertrialInterval))]
        public IIntertrialInterval IntertrialInterval { get; set; }

        [AppendSelection(
            typeof(SimpleStaircaseAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.StagedStaircase.StagedStaircaseAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.FixedPresentation.FixedPresentationAlgorithm),
            typeof(ProgressiveAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.ConstantStimulus.ConstantStimulusAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.AdaptiveScan.AdaptiveScanAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.Scripted.ScriptedAlgorithm)
        )]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }

        TaskType ITaskConfiguration.GetTaskType()
        {
            // The four-interval task with two alternatives.
            return TaskType._4I2A;
        }

        IAlgorithm ITaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }

        IntervalStyle IIntervalTaskParameters.IntervalStyle
        {
            get
            {
                return IntervalStyle;
            }
        }

        double IIntervalTaskParameters.InterStimulusInterval
        {
            get
            {
                // Converts milliseconds to seconds: the default 250 ms becomes 0.25 s.
                return 0.001 * InterStimulusInterval;
            }
        }
        double IIntervalTaskParameters.MinimumStimulusInterval
        {
            get
            {
                // The default 500 ms becomes 0.5 s.
                return 0.001 * MinimumStimulusInterval;
            }
        }

        double IIntervalTaskParameters.FeedbackDuration
        {
            get
            {
                // The default 250 ms becomes 0.25 s.
                return 0.001 * FeedbackDuration;
            }
        }

        double IIntervalTaskParameters.InterTrialInterval
        {
            get
            {
                // Delegates to the selected interval object; it throws if none has been chosen.
                return IntertrialInterval.GetDuration();
            }
        }

        IBinaryOutcomeAlgorithm IIntervalTaskParameters.GetAlgorithm()
        {
            return Algorithm;
        }

        /// <summary>
        /// The Style dropdown finds this method by the string "GetStyleChoices". Values are the
        /// enum integers in the order Sterile, Cartoon, Stylish, and the labels are written here
        /// rather than taken from an extension method.
        /// </summary>
        public static List<ValueNamePair> GetStyleChoices()
        {
            return new List<ValueNamePair>() {
                new ValueNamePair((int)IntervalStyle.Sterile, "Sterile"),
                new ValueNamePair((int)IntervalStyle.Cartoon, "Cartoon"),
                new ValueNamePair((int)IntervalStyle.Stylish, "Stylish"),
            };
        }

    }
    /// <summary>
    /// The same timing fields and defaults as FourInterval but without a style choice, and it
    /// reports TaskType._4I2C instead of _4I2A.
    /// </summary>
    [PropertyChoiceTitle("Four Interval Discrimination", "Four intervals, two alternatives (non-AFC)", ChoiceRenderingModifier.Default)]
    [DoubleFieldDisplay("InterstimInterval", "Interstimulus Interval", 250, 0, 10000, "ms")]
    [DoubleFieldDisplay("MinStimInterval", "Minimum Stimulus Interval", 500, 0, 10000, "ms")]
    [DoubleFieldDisplay("FeedbackDuration", "Feedback Duration", 250, 0, 10000, "ms")]
    public class FourIntervalChoice : StimulusPropertyGroup, ITaskConfiguration, IIntervalTaskParameters
    {
        // durations stored in milliseconds
        [DisplayInputField("InterstimInterval")]
        public double InterStimulusInterval { get; set; }
        [DisplayInputField("MinStimInterval")]
        public double MinimumStimulusInterval { get; set; }
        [DisplayInputField("FeedbackDuration")]
        public double FeedbackDuration { get; set; }
        [AppendSelection(typeof(FixedIntertrialInterval),
                            typeof(RovingIntertrialInterval))]
        public IIntertrialInterval IntertrialInterval { get; set; }

        /// <summary>
        /// FixedPresentationAlgorithm is listed first here, unlike in FourInterval.
        /// </summary>
        [AppendSelection(
            typeof(RALNOFEN.Parameters.Algorithms.FixedPresentation.FixedPresentationAlgorithm),
            typeof(SimpleStaircaseAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.StagedStaircase.StagedStaircaseAlgorithm),
            typeof(ProgressiveAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.ConstantStimulus.ConstantStimulusAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.AdaptiveScan.AdaptiveScanAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.Scripted.ScriptedAlgorithm)
        )]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }

        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType._4I2C;
        }

        IAlgorithm ITaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }

        IntervalStyle IIntervalTaskParameters.IntervalStyle
        {
            get
            {
                // Always Sterile, since this class has no style field.
                return IntervalStyle.Sterile;
            }
        }

        double IIntervalTaskParameters.InterStimulusInterval
        {
            get
            {
                // For example, 250 ms gives 0.25 s.
                return 0.001 * InterStimulusInterval;
            }
        }
        double IIntervalTaskParameters.MinimumStimulusInterval
        {
            get
            {
                return 0.001 * MinimumStimulusInterval;
            }
        }

        double IIntervalTaskParameters.FeedbackDuration
        {
            get
            {
                return 0.001 * FeedbackDuration;
            }
        }

        double IIntervalTaskParameters.InterTrialInterval
        {
            get
            {
                // Passed on unconverted from the chosen fixed or roving interval.
                return IntertrialInterval.GetDuration();
            }
        }

        IBinaryOutcomeAlgorithm IIntervalTaskParameters.GetAlgorithm()
        {
            return Algorithm;
        }
    }

    /// <summary>
    /// Three intervals with the same timing defaults as the four-interval classes; it reports
    /// TaskType._3I2A and has no style choice.
    /// </summary>
    [PropertyChoiceTitle("Three Interval", "Three Intervals, Two AFC", ChoiceRenderingModifier.Default)]
    [DoubleFieldDisplay("InterstimInterval", "Interstimulus Interval", 250, 0, 10000, "ms")]
    [DoubleFieldDisplay("MinStimInterval", "Minimum Stimulus Interval", 500, 0, 10000, "ms")]
    [DoubleFieldDisplay("FeedbackDuration", "Feedback Duration", 250, 0, 10000, "ms")]
    public class ThreeInterval : StimulusPropertyGroup, ITaskConfiguration, IIntervalTaskParameters
    {
        // durations stored in milliseconds
        [DisplayInputField("InterstimInterval")]
        public double InterStimulusInterval { get; set; }
        [DisplayInputField("MinStimInterval")]
        public double MinimumStimulusInterval { get; set; }
        [DisplayInputField("FeedbackDuration")]
        public double FeedbackDuration { get; set; }
        [AppendSelection(typeof(FixedIntertrialInterval),
                            typeof(RovingIntertrialInterval))]
        public IIntertrialInterval IntertrialInterval { get; set; }

        [AppendSelection(
            typeof(RALNOFEN.Parameters.Algorithms.FixedPresentation.FixedPresentationAlgorithm),
            typeof(SimpleStaircaseAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.StagedStaircase.StagedStaircaseAlgorithm),
            typeof(ProgressiveAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.ConstantStimulus.ConstantStimulusAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.AdaptiveScan.AdaptiveScanAlgorithm),
            typeof(RALNOFEN.Parameters.Algorithms.Scripted.ScriptedAlgorithm)
        )]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }

        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType._3I2A;
        }

        IAlgorithm ITaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }
        IntervalStyle IIntervalTaskParameters.IntervalStyle
        {
            get
            {
                // Always Sterile; there is no setting that changes it.
                return IntervalStyle.Sterile;
            }
        }

        double IIntervalTaskParameters.InterStimulusInterval
        {
            get
            {
                // For example, 250 ms gives 0.25 s.
                return 0.001 * InterStimulusInterval;
            }
        }
        double IIntervalTaskParameters.MinimumStimulusInterval
        {
            get
            {
                return 0.001 * MinimumStimulusInterval;
            }
        }

        double IIntervalTaskParameters.FeedbackDuration
        {
            get
            {
                return 0.001 * FeedbackDuration;
            }
        }

        double IIntervalTaskParameters.InterTrialInterval
        {
            get
            {
                // Passed on unconverted, and throws if no interval type has been selected.
                return IntertrialInterval.GetDuration();
            }
        }

        IBinaryOutcomeAlgorithm IIntervalTaskParameters.GetAlgorithm()
        {
            return Algorithm;
        }
        
    }
}
