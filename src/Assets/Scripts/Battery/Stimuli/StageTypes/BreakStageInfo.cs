/*
 * Describes a timed break stage. It holds the duration in seconds, the text shown, and whether the
 * break ends on its own at timeout or may be skipped. Its labels append the duration in words.
 */
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.MonoBehaviours;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using LightJson;
using LightJson.Serialization;
using Serialization;

namespace Stimuli
{
    [PropertyChoiceTitle ("Break")]
    [PropertyChoiceInfo ("Initiate a timed break.")]
    [StringFieldDisplay ("StageLabel", "Stage Label", "Break")]
    [IntFieldDisplay ("Duration", "Break Duration", 60, 0, unit: "s")]
    [MultiLineStringFieldDisplay ("BreakText", "Break Text", "Take a break")]
    [BoolDisplay("AutoEnd", "Automatically End at Timeout", true)]
    [BoolDisplay ("AllowSkip", "Allow Skipping", false)]
    public class BreakStageInfo : GeneralBatteryStageInfo
    {
        /// <summary>
        /// Whole seconds, default 60, minimum 0.
        /// </summary>
        [DisplayInputField ("Duration")]
        public int BreakDuration { get; set; }

        [DisplayInputField ("BreakText")]
        public string BreakText { get; set; }

        [DisplayInputField("AutoEnd")]
        public bool AutomaticallyEndBreak { get; set; }

        [DisplayInputField ("AllowSkip")]
        public bool AllowSkipBreak { get; set; }

        public override string DisplayStageTypeText => "Break";

        /// <summary>
        /// DisplayText and DisplayName are built the same way. With label "Break" and 150 seconds,
        /// both read "Break (2 minutes 30 seconds)".
        /// </summary>
        public override string DisplayText => StageLabel + " (" + GetBreakDurationString() + ")";

        public override string DisplayName => StageLabel + " (" + GetBreakDurationString() + ")";

        /// <summary>
        /// Splits the seconds into whole minutes and a remainder. For example, 120 gives "2
        /// minutes" with the zero seconds dropped, 45 gives "45 seconds", and 0 gives "0 seconds".
        /// </summary>
        private string GetBreakDurationString()
        {
            int minutes = BreakDuration / 60;
            int seconds = BreakDuration % 60;
            if (minutes > 0)
            {
                if (seconds == 0) { return string.Format("{0} minutes", minutes); }
                else { return string.Format("{0} minutes {1} seconds", minutes, seconds); }
            }
            else { return string.Format("{0} seconds", seconds); }
        }

        /// <summary>
        /// Returns the battery names from BatterySerialization as a new list.
        /// </summary>
        public static List<string> GetBatteriesList() => BatterySerialization.GetBatteryNames().ToList();
    }
}
