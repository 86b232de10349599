/*
 * Describes a stage that carries one set of global configuration options. The set is chosen from
 * the option classes of several task engines, the break panel, or the progress options defined
 * here. The stage's labels name the chosen set through BatteryStageName.
 */
using System;
using RALNOFEN.MonoBehaviours;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using LightJson;
using Serialization;

namespace Stimuli
{
    [PropertyChoiceTitle ("Global: Configuration Options", "ConfigurationOptions")]
    [StringFieldDisplay ("StageLabel", "Stage Label", "Configuration Options")]
    public class ConfigurationStageInfo : GeneralBatteryStageInfo
    {
        [AppendSelection (typeof (ProgressConfigurationOptions),
            typeof (TrailMakingTaskEngine.ConfigurationOptions),
            typeof (WordListTaskEngine.ConfigurationOptions),
            typeof (DrawingTaskEngine.ConfigurationOptions),
            typeof (QuestionTaskEngine.ConfigurationOptions),
            typeof (BreakPanelUI.ConfigurationOptions),
            typeof (QAAQTaskEngine.ConfigurationOptions),
            typeof (QCCQTaskEngine.ConfigurationOptions),
            typeof (SpatialReleaseEngine.ConfigurationOptions),
            typeof (OpenIntervalTaskEngine.ConfigurationOptions),
            typeof (DigitSequenceEngine.ConfigurationOptions),
            typeof (YesNoTaskEngine.ConfigurationOptions),
            typeof (ReadingSpeedTaskEngine.ConfigurationOptions)
        )]
        public IBatteryStageConfiguration BatteryStageConfiguration { get; set; }

        public override string DisplayStageTypeText => "Configuration Options";

        /// <summary>
        /// This reads "Configure: Progress" when progress options are chosen, and "Configure: None"
        /// when nothing is chosen.
        /// </summary>
        public override string DisplayText => "Configure: " + (BatteryStageConfiguration?.BatteryStageName ?? "None");

        public override string DisplayName => DisplayText;

        public override bool IsTestable => false;
    }

    [PropertyChoiceTitle ("Progress Options", "ProgressOptions")]
    [DoubleFieldDisplay ("MaxProgress", "Maximum Progress", 0D, 0)]
    [StringFieldDisplay ("CurProgress", "Progress Variable", "progress")]
    [BoolDisplay ("ShowProgressText", "Show Progress Text (%)", true)]
    public class ProgressConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
    {
        /// <summary>
        /// A fixed name that feeds the configuration stage's display text.
        /// </summary>
        public string BatteryStageName => "Progress";

        /// <summary>
        /// Defaults to 0, with a minimum of 0.
        /// </summary>
        [DisplayInputField ("MaxProgress")]
        public double MaxProgress { get; set; }

        /// <summary>
        /// This is marked as an output, not an input. CurProgressKey below holds the variable name
        /// entered in the Progress Variable field, which defaults to "progress".
        /// </summary>
        [OutputField("CurProgress")]
        public double CurProgress { get; set; }

        [DisplayOutputFieldKey ("CurProgress")]
        public string CurProgressKey { get; set; }

        [DisplayInputField ("ShowProgressText")]
        public bool ShowProgressText { get; set; }
    }
}
