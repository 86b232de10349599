/*
 * Writes one log row per trial of the left/right response task. The base logger receives
 * application, player, study, battery and run identifiers. The column mapping declares the eight
 * fields, and the value mapping turns the numeric Stage column into its enum names.
 */
using System;
using RALNOFEN.Users;
using LightJson;
using UnityEngine;
using IO = RALNOFEN.IO;
using Logging = RALNOFEN.IO.Logging;
using Utility = RALNOFEN.Utility;

namespace Cognitive.DogsAndMonkeys
{
    public class DogsAndMonkeysLog : Logging.Logger
    {
        public override string Name => "DogsAndMonkeys";

        public DogsAndMonkeysLog()
            : base(
                  ApplicationData.Name,
                  ApplicationData.Version,
                  PlayerData.LoggingName,
                  Study.RALNOFENScience.Organization,
                  Study.RALNOFENScience.Study,
                  SettingsMenu.BatteryNumber,
                  new []{ SettingsMenu.RunNumber },
                  Study.RALNOFENScience.PushLogs,
                  "|"){}

        /// <summary>
        /// The column order here must match the order of arguments passed to PushLine below.
        /// </summary>
        protected override JsonObject ConstructColumnMapping()
        {
            var mapping = new JsonObject();

            mapping.Add("default", new JsonArray()
            {
                "Stage",
                "Trial",
                "Target",
                "StimPos",
                "ChoicePos",
                "Correct",
                "PresentationTime",
                "ResponseTime"
            });

            return mapping;
        }

        protected override JsonObject ConstructValueMapping()
        {
            var mapping = new JsonObject();

            // Stage is written as an integer, and this mapping supplies the names for those
            // integers.
            mapping.Add("Stage", Utility.EnumUtility.ToJsonObject<DogsAndMonkeysEngine.Stage>());

            return mapping;
        }

        public void LogDogsAndMonkeysTrial(DogsAndMonkeysEngine.Stage stage, int trial, bool target, int stimPos, int choicePos,
            bool isCorrect, double presentationTime, double responseTime)
        {
            // Stage is cast to int to match the value mapping above.
            PushLine((int)stage, trial, target, stimPos, choicePos, isCorrect, presentationTime, responseTime);
        }
    }
}
