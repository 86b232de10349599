/*
 * Runs saved batteries end to end and checks which stages show, in what order, and what they
 * record. Each test starts the program through Panels.Start and builds stages with Stage, Page and
 * Script. It then saves and runs them, stepping through pages with Continue or SkipBreak while
 * reading the on-screen instructions header. Results come from the battery events log, the
 * Variables of the latest battery report, run.Errors, the modal dialog's title and text, or the
 * text of an error break.
 */
using System.Linq;
using RALNOFEN.UI.Dialogs;
using Serialization;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Program.Tests.Battery.Panels;
using static Program.Tests.ProgramRun;

namespace Program.Tests.Battery
{
    public class BatteryRunTests
    {
        [Fact]
        public void SavedBatteryRunsFromTitleStageAfterStageAndLogsItsInput()
        {
            using var run = Start();
            var input = new InputStageInfo("Who", "Enter your age");
            input.Elements.Add(new InputStageElement { Key = "age", LabelText = "Age" });
            // Save gives the battery a fresh name, which the title dropdown is then matched on.
            var battery = Save(Page("Hello"), input, Stage<BreakStageInfo>(b => b.AllowSkipBreak = true));

            run.Menu.PushWindowState(MenuManager.WindowState.Title);
            run.Frames(10);
            var title = Shown<TitleScreenUI>();
            var dropdown = Field<Dropdown>(title, "batteryDropdown");
            // FindIndex gives -1 when the name is not among the options.
            dropdown.value = dropdown.options.FindIndex(o => o.text == battery.Name);
            Click(title, "runBatteryButton");
            run.Frames(10);

            Assert.Equal("Hello", Instructions());
            Continue(run);

            var inputPanel = Shown<InputPanelUI>();
            var field = Field<GameObject>(inputPanel, "widgetArea").GetComponentsInChildren<InputField>().Single();
            field.text = "42";
            // Setting text does not raise onEndEdit, so the test raises it itself with the same
            // value.
            field.onEndEdit.Invoke("42");
            Click(inputPanel, "continueButton");
            run.Frames(10);

            Assert.NotNull(Shown<BreakPanelUI>());
            SkipBreak(run);
            // After the last stage the same title screen object comes back.
            Assert.Same(title, Shown<TitleScreenUI>());

            // Of the page, input and break stages, only the input stage writes a battery event
            // line, hence Single.
            string inputLine = BatteryEvents(run).Single();
            Assert.StartsWith("Input|1|", inputLine);
            Assert.Contains("|Who|", inputLine);
            Assert.Contains("\"age\":\"42\"", inputLine);
            Assert.Equal("42", Globals(run)["age"].AsString);
            Assert.True(run.Errors.Count == 0, string.Join("\n----\n", run.Errors));
        }

        [Fact]
        public void SubBatteryStagesRunInPlaceOfTheStage()
        {
            using var run = Start();
            var inner = Save(Page("Inside 1"), Page("Inside 2"));
            Run(run, Page("Before"), Stage<SubBatteryStageInfo>(s => s.BatteryName = inner.Name), Page("After"));

            var seen = new System.Collections.Generic.List<string>();
            // Stops at null, once no page shows, or at a header already seen, which also ends the
            // loop if Continue leaves a page on screen.
            while (Instructions() is string header && !seen.Contains(header))
            {
                seen.Add(header);
                Continue(run);
            }

            Assert.Equal(new[] { "Before", "Inside 1", "Inside 2", "After" }, seen);
        }

        [Theory]
        [InlineData(true, "Inside")]
        [InlineData(false, "After")]
        public void ConditionalSubBatteryRunsWhenTheGlobalAnEarlierScriptSetSaysSo(bool flag, string firstPage)
        {
            using var run = Start();
            var inner = Save(Page("Inside"));
            Run(run,
                Script("global bool go = false;\nvoid Run()\n{\n    go = " + flag.ToString().ToLower() + ";\n}"),
                Stage<ConditionalSubBatteryStageInfo>(c =>
                {
                    c.BatteryName = inner.Name;
                    c.ScriptText = "extern bool go;\nbool RunBattery()\n{\n    return go;\n}";
                }),
                Page("After"));

            // A true flag shows Inside first, while false passes over the sub-battery to After.
            Assert.Equal(firstPage, Instructions());
            Assert.Equal(flag, Globals(run)["go"].AsBoolean);
        }

        [Fact]
        public void LoopedConditionalSubBatteryRepeatsUntilItsScriptFails()
        {
            using var run = Start();
            var inner = Save(Page("Inside"));
            Run(run,
                Stage<ConditionalSubBatteryStageInfo>(c =>
                {
                    c.BatteryName = inner.Name;
                    c.LoopBattery = true;
                    // n is not global and keeps its value between calls: the script returns true
                    // at 1, 2 and 3 and false at 4, so the inner battery runs three times.
                    c.ScriptText = "int n = 0;\nbool RunBattery()\n{\n    n++;\n    return n <= 3;\n}";
                }),
                Page("After"));

            int insides = 0;
            // The cap of 10 stops the loop if the script never fails.
            while (Instructions() == "Inside" && insides < 10)
            {
                insides++;
                Continue(run);
            }

            Assert.Equal(3, insides);
            Assert.Equal("After", Instructions());
        }

        [Fact]
        public void ConfigurationStageSetsUpTheProgressThatIncrementStagesAdvance()
        {
            using var run = Start();
            Run(run,
                Stage<ConfigurationStageInfo>(c => c.BatteryStageConfiguration = new ProgressConfigurationOptions { CurProgressKey = "done", MaxProgress = 10 }),
                Stage<IncrementProgressStageInfo>(i => i.IncrementBy = 2.5),
                Stage<IncrementProgressStageInfo>(i => i.IncrementBy = 1),
                Page("End"));

            Assert.Equal("End", Instructions());
            // 2.5 plus 1 gives 3.5, and MaxProgress 10 is never reached.
            Assert.Equal(3.5, Globals(run)["done"].AsNumber);
            Assert.Empty(run.Errors);
        }

        [Fact]
        public void ProgressConfigurationOfASubBatteryEndsWithIt()
        {
            using var run = Start();
            var inner = Save(
                Stage<ConfigurationStageInfo>(c => c.BatteryStageConfiguration = new ProgressConfigurationOptions { CurProgressKey = "done" }),
                Stage<IncrementProgressStageInfo>(i => i.IncrementBy = 1));
            Run(run, Stage<SubBatteryStageInfo>(s => s.BatteryName = inner.Name), Stage<IncrementProgressStageInfo>(i => i.IncrementBy = 5), Page("End"));

            Assert.Equal("End", Instructions());
            // The inner increment of 1 stays, while the outer increment of 5 finds no
            // configuration, since that one ended with the sub-battery.
            Assert.Equal(1.0, Globals(run)["done"].AsNumber);
            Assert.Contains(run.Errors, e => e.Contains("no progress configuration is present"));
        }

        [Theory]
        [InlineData("Ann", "Gated")]
        [InlineData("Bob", "After")]
        public void StageRunsOnlyWhenItsPrecursorHolds(string name, string firstPage)
        {
            using var run = Start();
            var gated = Page("Gated");
            // The page runs only when the variable name equals Ann, so Bob skips straight to
            // After.
            gated.StagePrecursor = new StringComparisonPrecursor { ValueAKey = "name", ValueB = "Ann", RunOnEquality = true };
            Run(run, Script("global string name = \"" + name + "\";\nvoid Run()\n{\n}"), gated, Page("After"));

            Assert.Equal(firstPage, Instructions());
        }

        [Theory]
        [InlineData("increment", "Attempting to increment progress when no progress configuration is present")]
        [InlineData("pipes", "Unimplemented BatteryStageInfo Support")]
        public void StageThatCannotRunIsReportedAndPassedOver(string stage, string error)
        {
            using var run = Start();
            // PipesStageInfo is not supported, and an increment with no configuration before it
            // has nothing to advance.
            Run(run, stage == "pipes" ? Stage<PipesStageInfo>() : Stage<IncrementProgressStageInfo>(i => i.IncrementBy = 1), Page("End"));

            Assert.Equal("End", Instructions());
            Assert.Contains(run.Errors, e => e.Contains(error));
        }

        [Fact]
        public void PrependedWarningsAndUnsatisfiedVariablesComeBeforeTheBattery()
        {
            using var run = Start();
            // Listener volume is lowered to 0.5 to draw the Volume Warning. It is restored in
            // finally because AudioListener.volume is global and would carry into later tests.
            AudioListener.volume = 0.5f;
            try
            {
                Run(run, Script("extern double gain;\nglobal double twice = 0;\nvoid Run()\n{\n    twice = gain * 2;\n}"),
                    Stage<VisualizationStageInfo>(v => v.AssessmentInfo = Assessments.Noise(levelRegulated: false)));
            }
            finally
            {
                AudioListener.volume = 1f;
            }

            Assert.Equal("Volume Warning", Instructions());
            Continue(run);
            Assert.Equal("Level Regulation Warning", Instructions());
            Continue(run);

            var inputPanel = Shown<InputPanelUI>();
            Assert.Equal("Unsatisfied Variables", Field<Text>(inputPanel, "titleText").text);
            var field = Field<GameObject>(inputPanel, "widgetArea").GetComponentsInChildren<InputField>().Single();
            // An extern double is asked for through a decimal-number field.
            Assert.Equal(InputField.ContentType.DecimalNumber, field.contentType);
            field.onEndEdit.Invoke("1.5");
            Click(inputPanel, "continueButton");
            run.Frames(10);

            // A gain of 1.5 gives twice as 3.0.
            Assert.Equal(3.0, Globals(run)["twice"].AsNumber);
            // Although built without a level regulator, the visualized assessment has one once the
            // warning is passed.
            Assert.True(Field<AssessmentInfo>(Shown<VisualizationPanelUI>(), "assessment").HasLevelRegulation());
        }

        [Fact]
        public void ScriptWithSyntaxErrorIsRefusedWithItsLineAndColumn()
        {
            using var run = Start();
            Run(run, Page("Never"), Stage<ScriptStageInfo>(s =>
            {
                s.StageLabel = "Broken";
                // The error is the semicolon on the third line: four spaces and "int x = " put it
                // at column 13.
                s.ScriptText = "void Run()\n{\n    int x = ;\n}";
            }));

            // Not even the first page shows, since the whole battery is refused.
            Assert.Null(Instructions());
            Assert.Equal("Parsing Error", ModalDialog.Instance.Title);
            Assert.Contains("\"Broken\" failed on line 3 column 13", ModalDialog.Instance.Text);
        }

        [Theory]
        [InlineData("empty", "Invalid Battery")]
        [InlineData("loop", "Battery Loop Error")]
        [InlineData("mismatch", "Parsing Error")]
        public void BatteryThatCannotRunIsRefusedBeforeItStarts(string fault, string dialog)
        {
            using var run = Start();
            BatteryInfo battery;
            switch (fault)
            {
                case "empty":
                    // Built without Save and with no stages.
                    battery = new BatteryInfo("Empty");
                    break;
                case "loop":
                    battery = Save(Page("Never"));
                    // The battery gets a sub-battery stage naming itself after it is saved, so
                    // running it would recurse.
                    battery.Stages.Add(Stage<SubBatteryStageInfo>(s => s.BatteryName = battery.Name));
                    break;
                default:
                    // v is declared as a global int and then as an extern string, a type mismatch.
                    battery = Save(Page("Never"), Script("global int v = 1;\nvoid Run()\n{\n}"), Script("extern string v;\nvoid Run()\n{\n}"));
                    break;
            }

            BatteryManager.RunBattery(battery, run.Menu);
            run.Frames(5);

            Assert.Null(Instructions());
            Assert.Equal(dialog, ModalDialog.Instance.Title);
        }

        [Theory]
        [InlineData("missing sub-battery", "Missing SubBattery")]
        [InlineData("script fault", "Script Runtime Error: Battery stage \"Faulty\" failed with error: Division by zero")]
        [InlineData("conditional fault", "Script Runtime Error: Battery stage \"Faulty (")]
        [InlineData("missing assessment", "Missing Assessment")]
        public void StageThatFailsShowsAnErrorBreakAndTheBatteryGoesOn(string fault, string message)
        {
            using var run = Start();
            // The divisor is a variable holding 0, so the fault is met when the script runs.
            const string divide = "int z = 0;\n    int x = 1 / z;\n";
            BatteryStageInfo failing;
            switch (fault)
            {
                case "missing sub-battery":
                    failing = Stage<SubBatteryStageInfo>(s => s.BatteryName = "No Such Battery");
                    break;
                case "script fault":
                    failing = Script("void Run()\n{\n    " + divide + "}");
                    ((ScriptStageInfo)failing).StageLabel = "Faulty";
                    break;
                case "conditional fault":
                    var inner = Save(Page("Inside"));
                    failing = Stage<ConditionalSubBatteryStageInfo>(c =>
                    {
                        c.StageLabel = "Faulty";
                        c.BatteryName = inner.Name;
                        c.ScriptText = "bool RunBattery()\n{\n    " + divide + "    return true;\n}";
                    });
                    break;
                default:
                    failing = Stage<SharedAssessmentStageInfo>(s => s.AssessmentName = "No Such Assessment");
                    break;
            }
            Run(run, failing, Page("After"));

            var breakPanel = Shown<BreakPanelUI>();
            Assert.NotNull(breakPanel);
            // The expected message is checked as part of the break text; for the conditional case
            // only the label and an opening parenthesis are fixed.
            Assert.Contains(message, Field<Text>(breakPanel, "breakText").text);
            Assert.Contains(run.Errors, e => e.Contains("Error break initiated"));
            // Skipping the error break lets the battery go on to the next stage.
            SkipBreak(run);
            Assert.Equal("After", Instructions());
        }
    }
}
