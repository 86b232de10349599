using System;
using System.IO;
using System.Linq;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Parameters;
using Serialization;
using Stimuli;
using UnityEngine.UI;
using Xunit;
using static Program.Tests.ProgramRun;

namespace Program.Tests.Reports
{
    /// <summary>What the report and log tests do as a user: sign in, reach the title window, run a saved battery, press buttons.</summary>
    internal static class ReportRun
    {
        /// <summary>
        /// Fails rather than clicking a hidden or disabled button, which a user could not press.
        /// onClick.Invoke by itself would run the handlers anyway.
        /// </summary>
        public static void Press(object owner, string button)
        {
            Button b = Field<Button>(owner, button);
            Assert.True(b.gameObject.activeInHierarchy && b.interactable, button + " cannot be pressed");
            b.onClick.Invoke();
        }

        /// <summary>The start's dialogs answered, the user's name entered in the settings window, Continue: the title window.</summary>
        public static TitleScreenUI SignIn(ProgramRun run, string userName)
        {
            // Keeps answering with OK until no dialog is showing, however many the start opens.
            while (ModalDialog.Instance != null && ModalDialog.Instance.IsShowing)
            {
                ModalDialog.Instance.Respond(ModalDialog.Response.OK);
            }
            SettingsInnerPanel settings = run.Find<SettingsInnerPanel>();
            Field<InputField>(settings, "userNameInputField").text = userName;
            Press(settings, "continueButton");
            // Fails the test if the title window never appears within the limit.
            Assert.True(run.Until(() => run.Find<TitleScreenUI>() != null, 600));
            run.Frames(30);
            return run.Find<TitleScreenUI>();
        }

        /// <summary>Saves a battery of these stages and runs it from the title window, as its Run button does.</summary>
        public static void RunFromTitle(ProgramRun run, TitleScreenUI title, string name, params BatteryStageInfo[] stages)
        {
            // The battery must be saved, and the window's list read again, before it is chosen.
            // Otherwise FindIndex returns -1 and the Run button would not run this battery.
            BatterySerialization.AddBattery(new BatteryInfo(name, "", stages), true);
            title.FocusAcquired();
            Dropdown batteries = Field<Dropdown>(title, "batteryDropdown");
            batteries.value = batteries.options.FindIndex(o => o.text == name);
            Press(title, "runBatteryButton");
            run.Frames(10);
        }

        public static ScriptStageInfo Script(string text)
        {
            ScriptStageInfo stage = new ScriptStageInfo();
            stage.BuildPartialPropertyGroup();
            stage.ScriptText = text;
            return stage;
        }

        public static ReportStageInfo Report(string header, params (string key, string label)[] elements)
        {
            ReportStageInfo stage = new ReportStageInfo();
            stage.BuildPartialPropertyGroup();
            stage.HeaderText = header;
            foreach ((string key, string label) in elements)
            {
                stage.Elements.Add(new ReportStageElement { Key = key, LabelText = label });
            }
            return stage;
        }

        /// <summary>The battery reports saved under the data folder.</summary>
        public static string[] SavedReports(ProgramRun run)
        {
            string folder = Path.Combine(run.DataFolder, "PersistentData", "BatteryReports");
            // A missing folder means no reports yet, and gives an empty array rather than an
            // exception. Reports sit in per-user subfolders, hence AllDirectories.
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json", SearchOption.AllDirectories) : new string[0];
        }
    }
}
