/*
 * Configures an open-interval task whose default instructions ask for a button press on hearing
 * tones, and whose warning text is shown after a response with no sound playing. OpenIntervalTask
 * exposes its settings through IOpenIntervalTask and converts the millisecond fields to seconds.
 * It hands the pre-stimulus wait to RovingPreStimulusInterval and the false-alarm handling to one
 * of two warning classes. RovingPreStimulusInterval draws from a Random supplied later through
 * IRandomizer, so AssignRandomizer must run before the first GetDuration. Trial statistics come
 * back through NotifyStats and are stored in output fields.
 */
using RALNOFEN.Parameters;
using System.Collections.Generic;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Parameters.Algorithms.ModifiedHughsonWestlake;
using RALNOFEN.Parameters.Algorithms.SimpleStaircase;
using RALNOFEN.Parameters.Algorithms.StagedStaircase;
using RALNOFEN.Parameters.Algorithms.FixedPresentation;
using RALNOFEN.Parameters.Algorithms.Progressive;
using RALNOFEN.Parameters.Algorithms.ConstantStimulus;
using RALNOFEN.Parameters.Algorithms.AdaptiveScan;
using RALNOFEN.Parameters.Algorithms.Scripted;
using System;
using UnityEngine;

namespace Stimuli.OpenInterval
{
    /// <summary>
    /// The bounds are entered in milliseconds, with defaults of 2000 to 10000 ms. The distribution
    /// dropdown takes its options from IntervalDistributionChoices and starts on entry 0.
    /// </summary>
    [PropertyChoiceTitle("", "Default"),
     DoubleFieldDisplay("LowerBound", "Interval Lower Bound", 2000.0, 0.0, 100000.0, "ms"),
     DoubleFieldDisplay("UpperBound", "Interval Upper Bound", 10000.0, 0.0, 100000.0, "ms"),
     EnumDropdownDisplay("IntervalDistribution", "Interval Distribution", 0, "IntervalDistributionChoices")]
    public class RovingPreStimulusInterval : StimulusPropertyGroup, IPreStimulusInterval, IRandomizer
    {
        [DisplayInputField("LowerBound")] public double LowerBound { get; set; }
        [DisplayInputFieldKey("LowerBound")] public string LowerBoundKey { get; set; }
        [DisplayInputField("UpperBound")] public double UpperBound { get; set; }
        [DisplayInputFieldKey("UpperBound")] public string UpperBoundKey { get; set; }
        [DisplayInputField("IntervalDistribution")] public IntervalDistribution IntervalDistribution { get; set; }

        /// <summary>
        /// Draws a random wait between the bounds and returns it in seconds.
        /// </summary>
        double IPreStimulusInterval.GetDuration()
        {
            switch(IntervalDistribution)
            {
            case IntervalDistribution.Linear:
                // This is a uniform draw. With bounds 2000 and 10000 and a draw of 0.5, the wait
                // is 2000 + 8000 * 0.5 = 6000 ms, returned as 6.0.
                return 0.001 * (LowerBound + (UpperBound - LowerBound) * Randomizer.NextDouble());
            case IntervalDistribution.Exponential:
                // The ratio of the bounds is raised to a random power, so waits spread evenly on a
                // log scale. With the same bounds and a draw of 0.5, the wait is 2000 * 5^0.5 ≈
                // 4472 ms, returned as about 4.47.
                return 0.001 * (LowerBound * Math.Pow(UpperBound / LowerBound, Randomizer.NextDouble()));
            default:
                // An unknown distribution is logged as an error, and then the linear draw is used
                // so a duration is still returned.
                Debug.LogError($"Unexpected IntervalDistribution: {IntervalDistribution}");
                goto case IntervalDistribution.Linear;
            }
        }


        /// <summary>
        /// The attribute above finds this method by name. Values 0 and 1 are the stored selections
        /// behind the two labels.
        /// </summary>
        public static List<ValueNamePair> IntervalDistributionChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair(0, "Linear"),
                new ValueNamePair(1, "Exponential")
            };
        }

        protected System.Random Randomizer
        {
            // The getter is called on every access, so the current Random from the assigning owner
            // is always used. The getter stays null until AssignRandomizer has run.
            get {return randomizerGetter();}
        }

        void IRandomizer.AssignRandomizer(Func<System.Random> randomizerGetter)
        {
            this.randomizerGetter = randomizerGetter;
        }

        Func<System.Random> randomizerGetter;
    }


    [PropertyChoiceTitle("Open Interval Task", "OpenIntervalTask"),
     StringFieldDisplay("InstructionsText", "Instructions", "Push the button when you hear the tones, even if they are very quiet."),
     DoubleFieldDisplay("ResponseTimeInterval", "Response Time Interval", 3000.0, 0.0, 100000.0, "ms"),
     DoubleFieldDisplay("FeedbackDuration", "Feedback Duration", 750.0, 0.0, 10000.0, "ms"),
     StringFieldDisplay("TrialCount", "Trial Count Output", ""),
     StringFieldDisplay("FalseAlarmCount", "False Alarm Count Output", ""),
     StringFieldDisplay("AverageResponseTime", "Average Response Time Output", "")]
    public class OpenIntervalTask : StimulusPropertyGroup, ITaskConfiguration, IOpenIntervalTask
    {
        [DisplayInputField("InstructionsText")] public string InstructionsText { get; set; }
        [AppendSelection(typeof(RovingPreStimulusInterval))] public IPreStimulusInterval PreStimulusInterval { get; set; }
        [DisplayInputField("ResponseTimeInterval")] public double ResponseTimeInterval { get; set; }
        [DisplayInputField("FeedbackDuration")] public double FeedbackDuration { get; set; }
        [AppendSelection(typeof(FalseAlarmWarningOn), typeof(FalseAlarmWarningOff))]
        public IFalseAlarmWarning FalseAlarmWarning { get; set; }
        [AppendSelection(typeof(ModifiedHughsonWestlakeAlgorithm),
                         typeof(SimpleStaircaseAlgorithm),
                         typeof(StagedStaircaseAlgorithm),
                         typeof(FixedPresentationAlgorithm),
                         typeof(ProgressiveAlgorithm),
                         typeof(ConstantStimulusAlgorithm),
                         typeof(AdaptiveScanAlgorithm),
                         typeof(ScriptedAlgorithm))]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }
        [DisplayOutputFieldKey("TrialCount")] public string TrialCountKey { get; set; }
        [OutputField("TrialCount")] public int TrialCount { get; set; }
        [DisplayOutputFieldKey("FalseAlarmCount")] public string FalseAlarmCountKey { get; set; }
        [OutputField("FalseAlarmCount")] public int FalseAlarmCount { get; set; }
        [DisplayOutputFieldKey("AverageResponseTime")] public string AverageResponseTimeKey { get; set; }
        [OutputField("AverageResponseTime")] public double AverageResponseTime { get; set; }

        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType.OpenInterval;
        }

        IAlgorithm ITaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }

        double IOpenIntervalTask.GetPreStimulusInterval()
        {
            // The duration is already in seconds, so unlike the fields below it is passed on
            // unscaled.
            return PreStimulusInterval.GetDuration();
        }

        double IOpenIntervalTask.ResponseTimeInterval
        {
            get { return 0.001 * ResponseTimeInterval; } // ms => s
        }

        double IOpenIntervalTask.FeedbackDuration
        {
            get{return 0.001 * FeedbackDuration;} // ms => s
        }

        string IOpenIntervalTask.InstructionsText
        {
            get{return InstructionsText;}
        }

        string IOpenIntervalTask.ErrorText
        {
            // These three members pass straight through to the selected warning strategy, so
            // switching between On and Off changes the text, duration and forgiveness limit
            // together.
            get {return FalseAlarmWarning.ErrorText;}

        }

        double IOpenIntervalTask.ErrorTextDuration
        {
            // The duration is entered in seconds, per its attribute, so no scaling is applied,
            // unlike the millisecond fields above.
            get {return FalseAlarmWarning.ErrorTextDuration;}
        }

        int IOpenIntervalTask.GetFalseAlarmsForgiven()
        {
            return FalseAlarmWarning.GetFalseAlarmsForgiven();
        }

        /// <summary>
        /// Stores the statistics in the output fields, where they appear under the keys set in the
        /// matching output key properties.
        /// </summary>
        void IOpenIntervalTask.NotifyStats(int trialCount, double averageResponseTime, int falseAlarmCount)
        {
            TrialCount = trialCount;
            AverageResponseTime = averageResponseTime;
            FalseAlarmCount = falseAlarmCount;
        }

        IBinaryOutcomeAlgorithm IOpenIntervalTask.GetAlgorithm()
        {
            return Algorithm;
        }
    }

    [PropertyChoiceTitle("Off", "")]
    public class FalseAlarmWarningOff : StimulusPropertyGroup, IFalseAlarmWarning
    {
        string IFalseAlarmWarning.ErrorText
        {
            // When the warning is off, it has empty text and zero duration.
            get {return "";}
        }

        double IFalseAlarmWarning.ErrorTextDuration
        {
            get {return 0.0;}
        }

        int IFalseAlarmWarning.GetFalseAlarmsForgiven()
        {
            // int.MaxValue means no reachable false-alarm count can pass the limit.
            return int.MaxValue;
        }
    }

    [PropertyChoiceTitle("On", ""),
     MultiLineStringFieldDisplay("ErrorText", "Error Text", "Oops! You responded when no sound was being played.\n" +
                                 "Try to be very careful and make sure you can hear the sound before you respond."),
     DoubleFieldDisplay("ErrorTextDuration", "Error Text Duration", 6.0, 0.0, 10000.0, "s"),
     IntFieldDisplay("FalseAlarmsForgiven", "False Alarms Forgiven", 3, 0, 10000, "false alarms")]
    public class FalseAlarmWarningOn : StimulusPropertyGroup, IFalseAlarmWarning
    {
        [DisplayInputField("ErrorText")] public string ErrorText { get; set; }
        [DisplayInputField("ErrorTextDuration")] public double ErrorTextDuration { get; set; }
        /// <summary>
        /// The default is 3, within the range 0 to 10000.
        /// </summary>
        [DisplayInputField("FalseAlarmsForgiven")] public int FalseAlarmsForgiven { get; set; }
        [DisplayInputFieldKey("FalseAlarmsForgiven")] public string FalseAlarmsForgivenKey { get; set; }

        string IFalseAlarmWarning.ErrorText
        {
            get{return ErrorText;}
        }

        double IFalseAlarmWarning.ErrorTextDuration
        {
            get{return ErrorTextDuration;}
        }

        int IFalseAlarmWarning.GetFalseAlarmsForgiven()
        {
            return FalseAlarmsForgiven;
        }
    }
}
