/*
 * Writes one log row per action in the block-sequence task, with the same identifier set as the
 * other loggers. The column mapping names six fields, and the value mapping is empty, so every
 * column is written as given.
 */
using System;
using RALNOFEN.IO.Logging;
using RALNOFEN.Users;
using LightJson;

namespace Cognitive.CorsiBlocks
{
    public class CorsiActionLog : Logger
    {
        public override string Name => "NeoCorsiAction";

        public CorsiActionLog()
            : base(
                ApplicationData.Name,
                ApplicationData.Version,
                PlayerData.LoggingName,
                Study.RALNOFENScience.Organization,
                Study.RALNOFENScience.Study,
                SettingsMenu.BatteryNumber,
                new[] { SettingsMenu.RunNumber },
                Study.RALNOFENScience.PushLogs,
                "|") { }

        protected override JsonObject ConstructColumnMapping()
        {
            var mapping = new JsonObject();

            // The column order here must match the order of arguments passed to PushLine below.
            mapping.Add(
                "default",
                new JsonArray()
                {
                    "trial",
                    "action",
                    "button_pressed",
                    "time_out",
                    "dwell_time",
                    "response_time"
                });

            return mapping;
        }

        protected override JsonObject ConstructValueMapping()
        {
            // No columns need value-to-name translation.
            return new JsonObject();
        }

        public void LogCorsiAction(
            int trial,
            int action,
            int buttonPressed,
            bool timeOut,
            double dwellTime,
            double responseTime)
        {
            // Arguments are pushed in the same order as the column list above.
            PushLine(
                trial,
                action,
                buttonPressed,
                timeOut,
                dwellTime,
                responseTime);
        }
    }
}
