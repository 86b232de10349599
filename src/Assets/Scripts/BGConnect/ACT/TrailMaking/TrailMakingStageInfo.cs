/*
 * Declares the editable settings for three trail-making stages: an instructions screen, the scored
 * task and an animated demonstration. The task and the demonstration share grid, marker, sound and
 * instruction settings. Class attributes attach a label and a starting value to each property. The
 * task holds one error behavior, chosen between the two ITrailMakingErrorBehavior implementations
 * at the end. That behavior's ShouldStop takes elapsed seconds and an error count, and reports
 * whether the task should end, why, and whether the stop is soft.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;
using Stimuli;

namespace ACT.TrailMaking
{
    /// <summary>
    /// Shared root for every trail-making stage; as with the question stages, the stage label
    /// serves as both display text and display name.
    /// </summary>
    [BoolDisplay(nameof(ShowContinueArrow), "Show Continue Arrow", false)]
    public abstract class TrailMakingBaseStageInfo : GeneralBatteryStageInfo
    {
        [DisplayInputField(nameof(ShowContinueArrow)), OverrideDefaultOrdering(1000)]
        public bool ShowContinueArrow { get; set; }

        public override string DisplayText => StageLabel;

        public override string DisplayName => StageLabel;
    }

    /// <summary>
    /// This stage only carries an instructions text; its attributes give it its own stage-label
    /// default.
    /// </summary>
    [PropertyChoiceTitle("ACT: Trail Making Instructions", "TrailMakingInstructions", RALNOFEN.Parameters.ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo("Display Instructions to the user.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Trail Making Instructions")]
    [MultiLineStringFieldDisplay(nameof(Instructions), "Instructions", "")]
    public class TrailMakingInstructionsStageInfo : TrailMakingBaseStageInfo
    {
        [DisplayInputField(nameof(Instructions))]
        public string Instructions { get; set; }

        public override string DisplayStageTypeText => "Trail Making Instructions";
    }

    /// <summary>
    /// The grid-type dropdown takes its choices from GetGridTypeLabels, which is named here through
    /// nameof, so a rename of that method must keep this reference in step.
    /// </summary>
    [StringDropdownDisplay(nameof(GridType), "Grid Type", null, false, nameof(GetGridTypeLabels), false)]
    [BoolDisplay(nameof(ShowStartEnd), "Show Start/End Markers", true)]
    [BoolDisplay(nameof(PlaySound), "Play Audio Feedback", false)]
    [MultiLineStringFieldDisplay(nameof(Instructions), "Instructions", "")]
    public abstract class TrailMakingGridStageInfo : TrailMakingBaseStageInfo
    {
        [DisplayInputField(nameof(GridType))]
        public string GridType { get; set; }

        [DisplayInputField(nameof(ShowStartEnd))]
        public bool ShowStartEnd { get; set; }

        [DisplayInputField(nameof(PlaySound))]
        public bool PlaySound { get; set; }

        [DisplayInputField(nameof(Instructions))]
        public string Instructions { get; set; }

        /// <summary>
        /// Copies the labels that CircleGrid reports into a new list on each call.
        /// </summary>
        public static List<string> GetGridTypeLabels()
        {
            return CircleGrid.GetGridLabels().ToList();
        }
    }

    /// <summary>
    /// PracticeMode, DemonstrateCount, DemonstrateAllAtStart, HelpOnErrorThreshold and
    /// SoftContinueTime each have a companion string property marked as their key through the same
    /// nameof. ShowCompletionTime has no key.
    /// </summary>
    [PropertyChoiceTitle("ACT: Trail Making Task", "TrailMakingTask", RALNOFEN.Parameters.ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo("Run the trail making task.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Trail Making Task")]
    [BoolDisplay(nameof(ShowCompletionTime), "Show Completion Timer", true)]
    [BoolDisplay(nameof(PracticeMode), "Practice Mode", false)]
    [IntFieldDisplay(nameof(DemonstrateCount), "Demonstrate Circle Count", 0, int.MinValue, int.MaxValue, "")]
    [BoolDisplay(nameof(DemonstrateAllAtStart), "Demonstrate All At Start", false)]
    [IntFieldDisplay(nameof(HelpOnErrorThreshold), "Help On Error Threshold", 1, 0, int.MaxValue, "errors")]
    [IntFieldDisplay(nameof(SoftContinueTime), "Soft Continue Time", 30, 0, int.MaxValue, "s")]
    public class TrailMakingTaskStageInfo : TrailMakingGridStageInfo
    {
        [DisplayInputField(nameof(ShowCompletionTime))]
        public bool ShowCompletionTime { get; set; }

        [DisplayInputField(nameof(PracticeMode))]
        public bool PracticeMode { get; set; }

        [DisplayInputFieldKey(nameof(PracticeMode))]
        public string PracticeModeKey { get; set; }

        [DisplayInputField(nameof(DemonstrateCount))]
        public int DemonstrateCount { get; set; }

        [DisplayInputFieldKey(nameof(DemonstrateCount))]
        public string DemonstrateCountKey { get; set; }

        [DisplayInputField(nameof(DemonstrateAllAtStart))]
        public bool DemonstrateAllAtStart { get; set; }

        [DisplayInputFieldKey(nameof(DemonstrateAllAtStart))]
        public string DemonstrateAllAtStartKey { get; set; }

        [DisplayInputField(nameof(HelpOnErrorThreshold))]
        public int HelpOnErrorThreshold { get; set; }

        [DisplayInputFieldKey(nameof(HelpOnErrorThreshold))]
        public string HelpOnErrorThresholdKey { get; set; }

        [DisplayInputField(nameof(SoftContinueTime))]
        public int SoftContinueTime { get; set; }

        [DisplayInputFieldKey(nameof(SoftContinueTime))]
        public string SoftContinueTimeKey { get; set; }

        /// <summary>
        /// The choice is limited to the two behaviors below: one never stops the task, and the
        /// other stops it on an error limit or a time limit.
        /// </summary>
        [AppendSelection(typeof(TrailMakingErrorBehaviorIgnore), typeof(TrailMakingErrorBehaviorStop))]
        public ITrailMakingErrorBehavior TrailMakingErrorBehavior { get; set; }

        public override string DisplayStageTypeText => "Trail Making Task";
    }

    /// <summary>
    /// Settings for the animated sample stage; the interval between nodes is labeled in
    /// milliseconds.
    /// </summary>
    [PropertyChoiceTitle("ACT: Trail Making Demo", "TrailMakingDemonstration", RALNOFEN.Parameters.ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo("Demonstrate a trail making sample.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Trail Making Demonstration")]
    [IntFieldDisplay(nameof(TimeBetweenNodes), "Time Between Nodes", 500, 0, int.MaxValue, "ms")]
    [IntFieldDisplay(nameof(DemoNodeCount), "Demo Node Count", 3, 1, int.MaxValue, "nodes")]
    [BoolDisplay(nameof(DemonstrateError), "Demo Error", false)]
    [BoolDisplay(nameof(Loop), "Loop", false)]
    public class TrailMakingDemonstrationStageInfo : TrailMakingGridStageInfo
    {
        [DisplayInputField(nameof(TimeBetweenNodes))]
        public int TimeBetweenNodes { get; set; }

        [DisplayInputField(nameof(DemoNodeCount))]
        public int DemoNodeCount { get; set; }

        [DisplayInputField(nameof(DemonstrateError))]
        public bool DemonstrateError { get; set; }

        [DisplayInputField(nameof(Loop))]
        public bool Loop { get; set; }

        public override string DisplayStageTypeText => "Trail Making Demo";
    }

    [PropertyChoiceTitle("Ignore Errors", "IgnoreErrors", RALNOFEN.Parameters.ChoiceRenderingModifier.None)]
    public class TrailMakingErrorBehaviorIgnore : CommonPropertyGroup, ITrailMakingErrorBehavior
    {
        /// <summary>
        /// Never ends the task and never asks for a soft stop, whatever the time or error count.
        /// </summary>
        public TrailMakingStopType ShouldStop(double secondsElapsed, int errorCount, out bool softStop)
        {
            softStop = false;
            return TrailMakingStopType.None;
        }
    }

    [PropertyChoiceTitle("Stop on Error", "StopOnError", RALNOFEN.Parameters.ChoiceRenderingModifier.None)]
    [IntFieldDisplay(nameof(MaximumErrors), "Maximum Errors", 5, 0, int.MaxValue, "errors")]
    [IntFieldDisplay(nameof(MaximumSeconds), "Maximum Seconds", 180, 0, int.MaxValue, "seconds")]
    [BoolDisplay(nameof(SafeArea), "Safe Area", false)]
    [BoolDisplay(nameof(SafeTimer), "Safe Timer", false)]
    [BoolDisplay(nameof(SoftStop), "Soft Stop", false)]
    [StringFieldDisplay(nameof(ErrorVariable), "Error Variable", "")]
    public class TrailMakingErrorBehaviorStop : CommonPropertyGroup, ITrailMakingErrorBehavior
    {
        [DisplayInputField(nameof(MaximumErrors))]
        public int MaximumErrors { get; set; }

        [DisplayInputField(nameof(MaximumSeconds))]
        public int MaximumSeconds { get; set; }

        [DisplayInputField(nameof(SafeArea))]
        public bool SafeArea { get; set; }

        [DisplayInputField(nameof(SafeTimer))]
        public bool SafeTimer { get; set; }

        [DisplayInputField(nameof(SoftStop))]
        public bool SoftStop { get; set; }

        /// <summary>
        /// Output value written by ShouldStop; the key string below names the same field.
        /// </summary>
        [OutputField(nameof(ErrorVariable))]
        public bool ErrorVariable { get; set; }
        [DisplayOutputFieldKey(nameof(ErrorVariable))]
        public string ErrorVariableKey { get; set; }

        /// <summary>
        /// Errors are checked before time, so when both limits are reached the result is
        /// TooManyErrors. A limit of 0 turns its check off. With MaximumErrors 5 and MaximumSeconds
        /// 0, four errors after 500 s gives None, and a fifth error gives TooManyErrors. softStop
        /// mirrors SoftStop even when None is returned. This method only ever sets ErrorVariable to
        /// true, when a limit trips.
        /// </summary>
        public TrailMakingStopType ShouldStop(double secondsElapsed, int errorCount, out bool softStop)
        {
            softStop = SoftStop;

            if (MaximumErrors > 0 && errorCount >= MaximumErrors)
            {
                ErrorVariable = true;
                return TrailMakingStopType.TooManyErrors;
            }

            if (MaximumSeconds > 0 && secondsElapsed >= MaximumSeconds)
            {
                ErrorVariable = true;
                return TrailMakingStopType.TimesUp;
            }

            return TrailMakingStopType.None;
        }
    }
}
