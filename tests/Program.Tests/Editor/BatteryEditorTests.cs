/*
 * Drives the battery editor end to end through its widgets and checks what it writes to the data
 * folder. EditorUi wraps a ProgramRun: it reaches the title window from the settings window, opens
 * the editor, picks stage kinds in the add panel, types into fields and clicks buttons, then lets
 * frames pass so the UI can react. The tests build batteries that way, save them and read the
 * saved JSON back. Some tests first write files with SaveAsFile into a run made with start: false,
 * then start a second run on that run's data folder so the program loads them. Dialogs are read
 * and answered through ModalDialog.Instance, and most tests end by checking that the run logged no
 * errors.
 */
using System;
using System.IO;
using System.Linq;
using LightJson;
using RALNOFEN.IO;
using RALNOFEN.Parameters;
using RALNOFEN.UI.Dialogs;
using Serialization;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Program.Tests.ProgramRun;

namespace Program.Tests.Editor
{
    // The battery editor as a user drives it: the title window's buttons open it, its buttons, fields and dropdown edit it.
    internal sealed class EditorUi
    {
        /// <summary>
        /// The run that every lookup, click and frame wait goes through; after a restart a new
        /// EditorUi must wrap the new run.
        /// </summary>
        public readonly ProgramRun Run;
        /// <summary>
        /// Looked up anew on each access, so it is null before the editor opens, which is what
        /// OpenEditor and the tests poll for.
        /// </summary>
        public BatteryCustomizationUI Ui => Run.Find<BatteryCustomizationUI>();
        /// <summary>
        /// Read from the editor's private field; both the add editor ("addEditorArea") and the edit
        /// editor ("editEditorArea", "editPanel") are reached through this control.
        /// </summary>
        public AddBatteryStagePanelControl Add => Field<AddBatteryStagePanelControl>(Ui, "addSpecialPanelControl");

        public EditorUi(ProgramRun run) => Run = run;

        // A file the program finds in its data folder when it starts
        public static void SaveAsFile(string folder, string name, IPropertyGroup group, int version)
        {
            // Serialize writes the group's values but not the version, so the version is stamped
            // here; the tests pass 6 for batteries and 4 for an assessment.
            JsonObject data = group.Serialize();
            data["Version"] = version;
            // The path comes from PathForDataFile, the same call the tests use to read saved
            // files, so the folder and name must be ones the program scans, such as "Batteries",
            // "StandardBatteries" or "Assessments".
            File.WriteAllText(DataManagement.PathForDataFile(folder, name + ".json"), data.ToString(false));
        }

        public void Answer(ModalDialog.Response response)
        {
            ModalDialog.Instance.Respond(response);
            // Two frames let the dialog close and the response take effect before the next
            // assertion reads the dialog or the files.
            Run.Frames(2);
        }

        // Settings window, then the title window, where saved batteries are read
        public TitleScreenUI OpenTitle()
        {
            while (ModalDialog.Instance.IsShowing) ModalDialog.Instance.Respond(ModalDialog.Response.OK);
            // Continue on the settings window leads to the title window; Until gives up after 600
            // and the assert then fails the test.
            Click(Run.Find<SettingsInnerPanel>(), "continueButton");
            Assert.True(Run.Until(() => Run.Find<TitleScreenUI>() != null, 600));
            // Thirty more frames before the window is used, as after every screen change in these
            // tests.
            Run.Frames(30);
            return Run.Find<TitleScreenUI>();
        }

        /// <summary>
        /// Option texts in dropdown order, so a battery's index in this array is the dropdown value
        /// that selects it, which OpenEditor relies on.
        /// </summary>
        public string[] TitleBatteries => Field<Dropdown>(Run.Find<TitleScreenUI>(), "batteryDropdown").options.Select(o => o.text).ToArray();

        // From the title window: "" for a new battery, or the name of a saved one to edit
        public void OpenEditor(string battery)
        {
            // A title window already shown is reused; otherwise the settings window is passed
            // first.
            TitleScreenUI title = Run.Find<TitleScreenUI>() ?? OpenTitle();
            if (battery == "")
            {
                Click(title, "newBatteryButton");
            }
            else
            {
                // A name that is not listed gives index -1.
                Field<Dropdown>(title, "batteryDropdown").value = Array.IndexOf(TitleBatteries, battery);
                Click(title, "editBatteryButton");
            }
            // The editor replaces the title window; the test fails if it has not appeared within
            // the limit.
            Assert.True(Run.Until(() => Ui != null, 600));
            Run.Frames(30);
        }

        // Opens the add panel on a stage kind, whose values its editor shows
        public void PickStage(string kind)
        {
            // Opens the add panel. Setting the dropdown value raises its change event, so the
            // panel shows the editor for that kind; if the kind is already the selected one, the
            // value does not change and no event fires.
            Click(Ui, "addSpecialButton");
            Dropdown dropdown = Field<Dropdown>(Add, "stageTypeDropdown");
            int index = dropdown.options.FindIndex(o => o.text == kind);
            // The message names the kind, so a failure shows which one the dropdown lacked.
            Assert.True(index >= 0, kind + " not offered");
            dropdown.value = index;
        }

        // A stage of that kind, with the label given typed in its first text value (its name or stage label)
        public void AddStage(string kind, string label = null)
        {
            PickStage(kind);
            // The first InputField in the editor area in hierarchy order; for the kinds used here
            // that is the stage label or the assessment name.
            InputField first = Field<GameObject>(Add, "addEditorArea").GetComponentInChildren<InputField>();
            // With no label, or a kind without a text field, the stage keeps its default values.
            if (first != null && label != null) Type(first, label);
            Click(Add, "addButton");
            Run.Frames(2);
        }

        // The widget of the value so titled in the add or edit panel's editor
        public T Widget<T>(string editorArea, string title) where T : Component =>
            Field<GameObject>(Add, editorArea).GetComponentsInChildren<Text>().First(t => t.text == title).transform.parent.GetComponentInChildren<T>();

        /// <summary>
        /// Picks the option with that text in the dropdown titled so in the add editor; an option
        /// not offered gives -1.
        /// </summary>
        public void Choose(string title, string option)
        {
            Dropdown dropdown = Widget<Dropdown>("addEditorArea", title);
            dropdown.value = dropdown.options.FindIndex(o => o.text == option);
        }

        /// <summary>
        /// Looks the field up on the editor window itself, for example "batteryNameInputField".
        /// </summary>
        public void Type(string field, string text) => Type(Field<InputField>(Ui, field), text);

        /// <summary>
        /// Sets the text and then raises onEndEdit, which runs the listeners that run when a user
        /// leaves the field.
        /// </summary>
        public static void Type(InputField input, string text)
        {
            input.text = text;
            // Setting text alone does not raise onEndEdit, so without this call the editor would
            // not see the value.
            input.onEndEdit.Invoke(text);
        }

        /// <summary>
        /// Includes inactive buttons; the tests index this array as the stage list, so index 0 is
        /// the first stage.
        /// </summary>
        public Button[] StageButtons => Field<GameObject>(Ui, "batteryStageScrollArea").GetComponentsInChildren<Button>(true);

        /// <summary>
        /// The first Text under each button, for example "Rest (1 minutes)" for a break labelled
        /// Rest.
        /// </summary>
        public string[] StageTexts => StageButtons.Select(b => b.GetComponentInChildren<Text>().text).ToArray();

        public void Select(int index)
        {
            // Raises the button's click directly rather than through a pointer event; one frame
            // lets the selection show.
            StageButtons[index].onClick.Invoke();
            Run.Frames(1);
        }

        public void Save()
        {
            // A dialog follows each save ("Battery Saved", "Invalid Name" or an overwrite
            // question), which the callers answer.
            Click(Ui, "saveButton");
            Run.Frames(2);
        }
    }

    /// <summary>
    /// Each test makes its own ProgramRun and disposes it with using; runs given the same
    /// dataFolder share the files saved in it.
    /// </summary>
    public class BatteryEditorTests
    {
        /// <summary>
        /// Reads a battery the program saved to the custom "Batteries" folder.
        /// </summary>
        private static JsonObject SavedFile(string name) =>
            JsonValue.Parse(File.ReadAllText(DataManagement.PathForDataFile("Batteries", name + ".json"))).AsJsonObject;

        /// <summary>
        /// The StageLabel of each saved stage, in saved order.
        /// </summary>
        private static string[] Labels(JsonObject battery) =>
            battery["Stages"].AsJsonArray.Select(s => s.AsJsonObject["StageLabel"].AsString).ToArray();

        [Fact]
        public void BatteryMadeInTheEditorIsSavedAndOpensAgainAfterARestart()
        {
            using var run = new ProgramRun();
            var editor = new EditorUi(run);
            // An empty name opens the editor on a new battery.
            editor.OpenEditor("");
            editor.AddStage("Instructions", "Welcome");
            editor.AddStage("Break", "Rest");
            editor.Type("batteryNameInputField", "My Battery");
            editor.Type("batteryDescriptionInputField", "Two stages");
            editor.Save();

            Assert.Equal("Battery Saved", ModalDialog.Instance.Title);
            editor.Answer(ModalDialog.Response.OK);
            JsonObject file = SavedFile("My Battery");
            // The program saves version 6, the number the tests also stamp with SaveAsFile.
            Assert.Equal(6, file["Version"].AsInteger);
            // Labels are saved as typed and in the order the stages were added.
            Assert.Equal(new[] { "Welcome", "Rest" }, Labels(file));

            // Saved: leaving asks nothing and the title window lists it
            Click(editor.Ui, "cancelButton");
            // The editor counts as left when it is either destroyed or inactive.
            Assert.True(run.Until(() => run.Find<BatteryCustomizationUI>() == null || !run.Find<BatteryCustomizationUI>().gameObject.activeInHierarchy, 600));
            Assert.False(ModalDialog.Instance.IsShowing);
            Assert.Equal(new[] { "My Battery" }, editor.TitleBatteries);
            Assert.Empty(run.Errors);

            // A second run on the same data folder acts as a restart, so My Battery must be loaded
            // back from disk.
            using var again = new ProgramRun(dataFolder: run.DataFolder);
            editor = new EditorUi(again);
            editor.OpenTitle();
            Assert.Equal(new[] { "My Battery" }, editor.TitleBatteries);
            editor.OpenEditor("My Battery");
            Assert.Equal("My Battery", ProgramRun.Field<InputField>(editor.Ui, "batteryNameInputField").text);
            Assert.Equal("Two stages", ProgramRun.Field<InputField>(editor.Ui, "batteryDescriptionInputField").text);
            // The break's button adds its duration to the label, "Rest (1 minutes)", while the
            // saved label stays "Rest".
            Assert.Equal(new[] { "Welcome", "Rest (1 minutes)" }, editor.StageTexts);
            Assert.Empty(again.Errors);
        }

        [Fact]
        public void EveryOfferedStageKindIsAddedOrRefusedWhenItNamesNothing()
        {
            using var run = new ProgramRun();
            var editor = new EditorUi(run);
            editor.OpenEditor("");
            Click(editor.Ui, "addSpecialButton");
            string[] kinds = ProgramRun.Field<Dropdown>(editor.Add, "stageTypeDropdown").options.Select(o => o.text).ToArray();
            // The add panel offers one kind more than the types the Stages list allows, the extra
            // being the clone entry picked in a later test.
            Assert.Equal(BatterySerializationTests.StageTypes().Count() + 1, kinds.Length);

            foreach (string kind in kinds)
            {
                int before = editor.StageButtons.Length;
                // Each stage is labelled "S " plus its kind, typed into the first text field.
                editor.AddStage(kind, "S " + kind);
                // With nothing chosen for it, a Shared Assessment stage names no assessment, so it
                // is refused with a dialog and the list does not grow.
                bool namesNothing = kind == "Shared Assessment";
                // The message carries the dialog text and the logged errors, so a failure shows
                // why.
                Assert.True(namesNothing == ModalDialog.Instance.IsShowing, kind + ": " + ModalDialog.Instance.Text + string.Join("\n", run.Errors));
                Assert.Equal(namesNothing ? before : before + 1, editor.StageButtons.Length);
                if (namesNothing)
                {
                    Assert.Equal("Invalid Stage", ModalDialog.Instance.Title);
                    editor.Answer(ModalDialog.Response.OK);
                }
            }

            editor.Type("batteryNameInputField", "Everything");
            editor.Save();
            editor.Answer(ModalDialog.Response.OK);
            JsonArray stages = SavedFile("Everything")["Stages"].AsJsonArray;
            // All kinds but the refused one are saved.
            Assert.Equal(kinds.Length - 1, stages.Count);
            // The first kind's first text field is the assessment name, so stage 0 holds "S New
            // Auditory Assessment" and stage 1 holds a copy of it.
            Assert.All(stages.Take(2), s => Assert.Equal("S New Auditory Assessment", s.AsJsonObject["Assessment"].AsJsonObject["Name"].AsString));   // the clone of stage 0
            Assert.All(stages.Skip(2), s => Assert.StartsWith("S ", s.AsJsonObject["StageLabel"].AsString));
            Assert.Empty(run.Errors);
        }

        [Fact]
        public void AddedStagesTakeTheValuesSetInTheirWidgets()
        {
            // This run is used only for its data folder, which gets the files before the program
            // starts on it.
            using var setup = new ProgramRun(start: false);
            // Two breaks, so the clone test below must pick the second by its text and not take
            // the first.
            var source = new BatteryInfo("Source", "", new BatteryStageInfo[] { new BreakStageInfo { StageLabel = "Borrowed" }, new BreakStageInfo { StageLabel = "Second" } });
            EditorUi.SaveAsFile("Batteries", "Source", source, 6);
            var tone = new AssessmentInfo { Name = "Tone" };
            // The assessment is built before it is serialized, as the stages are in the
            // serialization tests.
            tone.BuildPartialPropertyGroup();
            EditorUi.SaveAsFile("Assessments", "Tone", tone, 4);
            using var run = new ProgramRun(dataFolder: setup.DataFolder);
            var editor = new EditorUi(run);
            editor.OpenEditor("");

            editor.PickStage("New Auditory Assessment");
            EditorUi.Type(editor.Widget<InputField>("addEditorArea", "Assessment Name"), "Fresh");
            // Add As Local off makes the new assessment a shared one, saved as Fresh.json and
            // listed as "Shared: Fresh".
            editor.Widget<Toggle>("addEditorArea", "Add As Local").isOn = false;
            Click(editor.Add, "addButton");
            editor.PickStage("Shared Assessment");
            editor.Choose("Assessment Name", "Tone");
            // Copy As Local on adds the saved Tone as a local copy, listed as "Local: Tone".
            editor.Widget<Toggle>("addEditorArea", "Copy As Local").isOn = true;
            Click(editor.Add, "addButton");
            editor.PickStage("Clone Battery Stage");
            editor.Choose("Battery", "Source");
            // The stage dropdown lists Source's stages by their button text, so the default break
            // shows "0 seconds".
            editor.Choose("Battery Stage", "Second (0 seconds)");
            Click(editor.Add, "addButton");

            // No dialog means none of the three adds was refused.
            Assert.False(ModalDialog.Instance.IsShowing);
            Assert.Equal(new[] { "Shared: Fresh", "Local: Tone", "Second (0 seconds)" }, editor.StageTexts);
            Assert.True(File.Exists(DataManagement.PathForDataFile("Assessments", "Fresh.json")));
            Assert.Empty(run.Errors);
        }

        [Fact]
        public void LocalAssessmentIsEditedInTheAssessmentEditorAndItsStageIsSelectedOnReturn()
        {
            using var run = new ProgramRun();
            var editor = new EditorUi(run);
            editor.OpenEditor("");
            // An assessment added without touching Add As Local is local, as the title checked
            // below shows.
            editor.AddStage("New Auditory Assessment", "Tone");
            editor.AddStage("Break", "Rest");
            // Edit acts on the selected stage.
            editor.Select(0);
            Click(editor.Ui, "editStageButton");
            // The assessment editor replaces the battery editor.
            Assert.True(run.Until(() => run.Find<AssessmentSettingsUI>() != null, 600));
            run.Frames(30);
            Assert.Equal("Local Assessment", ProgramRun.Field<Text>(run.Find<AssessmentSettingsUI>(), "titleText").text);

            Click(run.Find<AssessmentSettingsUI>(), "cancelButton");
            // Cancel returns to the battery editor.
            Assert.True(run.Until(() => editor.Ui != null && editor.Ui.gameObject.activeInHierarchy, 600));
            run.Frames(30);

            // On return the edited stage is selected again, the other is not, and the info panel
            // describes it.
            Assert.True(editor.StageButtons[0].GetComponent<ListViewButtonControl>().Active);
            Assert.False(editor.StageButtons[1].GetComponent<ListViewButtonControl>().Active);
            Assert.Equal("Local Assessment", ProgramRun.Field<Text>(ProgramRun.Field<InfoPanelControl>(editor.Ui, "infoPanelControl"), "stageTypeText").text);

            // A visualization run from the editor comes back to it with the stage still selected
            Click(editor.Ui, "visualizeStageButton");
            // Waits until the panel holds its assessment, not only until it is shown, before
            // closing it.
            Assert.True(run.Until(() => run.Find<VisualizationPanelUI>() is VisualizationPanelUI p && Field<AssessmentInfo>(p, "assessment") != null, 600));
            Click(run.Find<VisualizationPanelUI>(), "closeButton");
            Assert.True(run.Until(() => editor.Ui != null && editor.Ui.gameObject.activeInHierarchy, 600));
            run.Frames(30);
            Assert.True(editor.StageButtons[0].GetComponent<ListViewButtonControl>().Active);
            // The errors are joined into the message so a failure shows them.
            Assert.True(run.Errors.Count == 0, string.Join("\n----\n", run.Errors));
        }

        [Fact]
        public void SelectedStageMovesUpAndDownWithinTheListAndIsRemoved()
        {
            using var run = new ProgramRun();
            var editor = new EditorUi(run);
            editor.OpenEditor("");
            foreach (string label in new[] { "A", "B", "C" }) editor.AddStage("Instructions", label);
            Button up = ProgramRun.Field<Button>(editor.Ui, "moveUpButton");
            Button down = ProgramRun.Field<Button>(editor.Ui, "moveDownButton");
            Assert.False(down.interactable);    // the added stage is selected, and last

            // Selects B.
            editor.Select(1);
            // B moves to the top, and up is then disabled.
            Click(editor.Ui, "moveUpButton");
            Assert.Equal(new[] { "B", "A", "C" }, editor.StageTexts);
            Assert.False(up.interactable);
            // Moving up the first stage again changes nothing.
            Click(editor.Ui, "moveUpButton");
            Assert.Equal(new[] { "B", "A", "C" }, editor.StageTexts);
            Click(editor.Ui, "moveDownButton");
            Click(editor.Ui, "moveDownButton");
            // Two moves down take B from first to last: B,A,C, then A,B,C, then A,C,B.
            Assert.Equal(new[] { "A", "C", "B" }, editor.StageTexts);
            Assert.False(down.interactable);

            editor.Select(0);
            // After A is removed nothing is selected, so remove is disabled.
            Click(editor.Ui, "removeButton");
            Assert.False(ProgramRun.Field<Button>(editor.Ui, "removeButton").interactable);
            Click(editor.Ui, "removeButton");     // nothing selected: nothing removed
            Assert.Equal(new[] { "C", "B" }, editor.StageTexts);

            editor.Type("batteryNameInputField", "Order");
            editor.Save();
            // The file keeps the list's order.
            Assert.Equal(new[] { "C", "B" }, Labels(SavedFile("Order")));
            Assert.Empty(run.Errors);
        }

        [Fact]
        public void StageIsEditedThroughItsWidgetsAndBadNumbersAreIgnored()
        {
            using var run = new ProgramRun();
            var editor = new EditorUi(run);
            editor.OpenEditor("");
            editor.AddStage("Break", "Rest");
            editor.Select(0);
            editor.Select(0);
            // With a stage selected, edit opens the edit panel inside the add control, filled with
            // the stage's values.
            Click(editor.Ui, "editStageButton");
            GameObject panel = ProgramRun.Field<GameObject>(editor.Add, "editPanel");
            Assert.True(panel.activeSelf);
            InputField label = editor.Widget<InputField>("editEditorArea", "Stage Label");
            Assert.Equal("Rest", label.text);

            // "ninety" is no number, so the duration keeps its value of 1 minutes while the label
            // change is still taken.
            EditorUi.Type(editor.Widget<InputField>("editEditorArea", "Break Duration"), "ninety");
            EditorUi.Type(label, "Long Rest");
            Click(editor.Add, "saveEditButton");

            // Saving the edit closes the panel, and both the list and the info panel show the new
            // label.
            Assert.False(panel.activeSelf);
            Assert.Equal(new[] { "Long Rest (1 minutes)" }, editor.StageTexts);
            Assert.Equal("Long Rest (1 minutes)", ProgramRun.Field<Text>(ProgramRun.Field<InfoPanelControl>(editor.Ui, "infoPanelControl"), "stageNameText").text);
            Assert.Empty(run.Errors);
        }

        [Theory]
        [InlineData(false, ModalDialog.Response.OK, "Battery Saved", "New")]
        [InlineData(false, ModalDialog.Response.Cancel, "", "Old")]
        [InlineData(true, ModalDialog.Response.OK, "Battery Saved", "New")]
        [InlineData(true, ModalDialog.Response.Cancel, "", "Old")]
        public void SavingOverASavedBatteryAsksFirst(bool standard, ModalDialog.Response answer, string result, string label)
        {
            using var setup = new ProgramRun(start: false);
            string folder = standard ? "StandardBatteries" : "Batteries";
            string oldPath = DataManagement.PathForDataFile(folder, "Same.json");
            // The old battery holds one stage labelled "Old", in either the standard or the custom
            // folder.
            EditorUi.SaveAsFile(folder, "Same", new BatteryInfo("Same", "", new BatteryStageInfo[] { new BreakStageInfo { StageLabel = "Old" } }), 6);
            using var run = new ProgramRun(dataFolder: setup.DataFolder);
            var editor = new EditorUi(run);
            editor.OpenEditor("");
            editor.AddStage("Break", "New");
            // The spaces around the name are typed on purpose; the overwrite question that follows
            // shows that " Same " still matches Same.
            editor.Type("batteryNameInputField", " Same ");
            editor.Save();

            Assert.Equal(standard ? "Overwrite Standard Battery?" : "Overwrite Battery?", ModalDialog.Instance.Title);
            editor.Answer(answer);

            // OK leads to the save confirmation; after Cancel no dialog title is left.
            Assert.Equal(result, ModalDialog.Instance.Title ?? "");
            string path = DataManagement.PathForDataFile("Batteries", "Same.json");
            // The battery is saved only to "Batteries"; when no file is there (Cancel over a
            // standard battery) the old standard file is read instead.
            Assert.Equal(label, Labels(JsonValue.Parse(File.ReadAllText(File.Exists(path) ? path : oldPath)).AsJsonObject).Single());
            if (standard) Assert.Equal(answer == ModalDialog.Response.Cancel, File.Exists(oldPath));   // a standard battery replaced is a custom one
            Assert.Empty(run.Errors);
        }

        [Fact]
        public void BatteryWithoutANameIsNotSaved()
        {
            using var run = new ProgramRun();
            var editor = new EditorUi(run);
            editor.OpenEditor("");
            editor.AddStage("Break", "Rest");
            // A name of spaces counts as no name.
            editor.Type("batteryNameInputField", "   ");
            editor.Save();

            Assert.Equal("Invalid Name", ModalDialog.Instance.Title);
            // Nothing is written when the name is refused.
            Assert.Empty(DataManagement.GetDataFiles("Batteries"));
        }

        [Theory]
        [InlineData(ModalDialog.Response.No, false)]
        [InlineData(ModalDialog.Response.Yes, true)]
        public void LeavingWithUnsavedChangesOffersToSave(ModalDialog.Response answer, bool saved)
        {
            using var run = new ProgramRun();
            var editor = new EditorUi(run);
            editor.OpenEditor("");
            editor.AddStage("Break", "Rest");
            editor.Type("batteryNameInputField", "Unsaved");
            // Leaving with a named, unsaved stage asks before closing.
            Click(editor.Ui, "cancelButton");

            Assert.Equal("Unsaved Changes", ModalDialog.Instance.Title);
            editor.Answer(answer);
            // 120 frames give time for the save, or for leaving, to finish.
            run.Frames(120);

            Assert.Equal(saved, File.Exists(DataManagement.PathForDataFile("Batteries", "Unsaved.json")));
            // Yes saves Unsaved.json and the editor stays open; No leaves without a file.
            Assert.Equal(saved, run.Find<BatteryCustomizationUI>()?.gameObject.activeInHierarchy ?? false);
            Assert.Empty(run.Errors);
        }
    }
}
