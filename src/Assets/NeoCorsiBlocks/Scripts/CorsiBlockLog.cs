/*
 * Records one pipe-delimited row for each Corsi block trial through the Logger base class. The
 * constructor passes the application, player, study, battery and run identifiers to the base, with
 * "|" as the separator. ConstructColumnMapping names nine columns under the "default" key.
 * LogCorsiBlockTrial pushes its nine arguments in the same order, so the column list and the
 * argument list must change together.
 */
using RALNOFEN.IO.Logging;
using RALNOFEN.Users;
using LightJson;
using System;
using Core = Study.RALNOFENScience;

namespace Cognitive.CorsiBlocks
{
    public class CorsiBlockLog : Logger
    {
        public override string Name
        {
            get { return "CorsiBlock"; }
        }

        public CorsiBlockLog() : base(ApplicationData.Name, ApplicationData.Version, PlayerData.LoggingName, Core.Organization, Core.Study, SettingsMenu.BatteryNumber, new int[] { SettingsMenu.RunNumber }, Core.PushLogs, "|")
        {}

        protected override JsonObject ConstructColumnMapping()
        {
            JsonObject result = new JsonObject();
            result.Add("default", new JsonArray()
            {
                "stage",
                "trial",
                "target_sequence",
                "response_sequence",
                "perfect_answer",
                "clear_count",
                "presentation_time",
                "response_start_time",
                "response_submit_time"
            });

            return result;
        }

        /// <summary>
        /// Returns an empty object, so this log declares no value mappings.
        /// </summary>
        protected override JsonObject ConstructValueMapping()
        {
            JsonObject result = new JsonObject();

            return result;
        }

        /// <summary>
        /// Each value lands in the column at the same position in the "default" list. The
        /// CorsiStage enum can go in the IConvertible array because C# enums implement
        /// IConvertible.
        /// </summary>
        public void LogCorsiBlockTrial(CorsiStage stage, int trialNum, string targetSequence, string responseSequence, bool isPerfect, int clearCount, double presentationTime, double responseStartTime, double responseSubmitTime)
        {
            PushLine(new IConvertible[]
            {
                stage,
                trialNum,
                targetSequence,
                responseSequence,
                isPerfect,
                clearCount,
                presentationTime,
                responseStartTime,
                responseSubmitTime
            });
        }
    }
}
