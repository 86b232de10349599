using System;
using System.IO;
using System.Linq;
using LightJson;
using RALNOFEN.Parameters;
using RALNOFEN.UI.Dialogs;
using Serialization;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;
using static Program.Tests.ProgramRun;

namespace Program.Tests.Battery
{
    /// <summary>What a user of a running battery does: press a panel's buttons, fill its fields, answer its dialogs.</summary>
    internal static class Panels
    {
        /// <summary>Starts the program and answers its start-up dialog, so that the dialogs a test looks at are the battery's.</summary>
        public static ProgramRun Start()
        {
            var run = new ProgramRun();
            // Every dialog still showing is answered, so none is left for a test to take for one
            // of the battery's.
            while (ModalDialog.Instance != null && ModalDialog.Instance.IsShowing)
            {
                Answer(ModalDialog.Response.OK);
            }
            run.Frames(10);
            // Start-up errors are dropped so that error checks count only what the test's battery
            // does.
            run.Errors.Clear();
            return run;
        }

        /// <summary>The panel now on screen (the active one of its type), or null.</summary>
        public static T Shown<T>() where T : Component =>
            UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(x => x.gameObject.activeInHierarchy);

        /// <summary>The header of the instructions page on screen, or null when none is.</summary>
        public static string Instructions() => Shown<InstructionsPanelUI>() is InstructionsPanelUI p ? Field<Text>(p, "titleText").text : null;

        /// <summary>Presses Continue on the instructions page on screen.</summary>
        public static void Continue(ProgramRun run)
        {
            Click(Shown<InstructionsPanelUI>(), "continueButton");
            run.Frames(5);
        }

        /// <summary>Skips the break on screen (confirming the dialog).</summary>
        public static void SkipBreak(ProgramRun run)
        {
            Click(Shown<BreakPanelUI>(), "skipBreakButton");
            Answer(ModalDialog.Response.Yes);
            run.Frames(5);
        }

        public static void Answer(ModalDialog.Response response) =>
            Click(ModalDialog.Instance, response == ModalDialog.Response.Yes ? "button1" : "button2");

        public static T Stage<T>(Action<T> set = null) where T : BatteryStageInfo, new()
        {
            var stage = new T();
            stage.BuildPartialPropertyGroup();
            set?.Invoke(stage);
            return stage;
        }

        public static InstructionsStageInfo Page(string header) => new InstructionsStageInfo(header, "text of " + header);

        public static ScriptStageInfo Script(string text) => Stage<ScriptStageInfo>(s => s.ScriptText = text);

        /// <summary>Saves a battery of these stages under a fresh name and returns it as the program keeps it.</summary>
        public static BatteryInfo Save(params BatteryStageInfo[] stages)
        {
            // "B" plus the first 8 hex digits of a new GUID gives a name like "B3f2a9c1e", so the
            // batteries saved by different tests do not share a name.
            string name = "B" + Guid.NewGuid().ToString("N").Substring(0, 8);
            BatterySerialization.AddBattery(new BatteryInfo(name, "", stages));
            // The battery is read back from storage, so tests hold it as the program keeps it.
            return BatterySerialization.GetBattery(name);
        }

        public static void Run(ProgramRun run, params BatteryStageInfo[] stages)
        {
            BatteryManager.RunBattery(Save(stages), run.Menu);
            run.Frames(5);
        }

        /// <summary>The lines (after the header) of the battery event logs written so far.</summary>
        public static string[] BatteryEvents(ProgramRun run) =>
            Directory.GetFiles(run.DataFolder, "*BatteryEvents*.log", SearchOption.AllDirectories)
                .SelectMany(File.ReadAllLines).Skip(1).ToArray();

        /// <summary>The battery variables recorded in the report of the last battery run.</summary>
        public static JsonObject Globals(ProgramRun run) =>
            JsonValue.Parse(File.ReadAllText(Directory.GetFiles(Path.Combine(run.DataFolder), "*.json", SearchOption.AllDirectories)
                .Where(f => f.Contains("BatteryReports")).OrderBy(File.GetLastWriteTimeUtc).Last()))["Variables"].AsJsonObject;
    }
}
