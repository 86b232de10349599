/*
 * Runs single battery stages and the visualization panel, and checks what each panel shows and
 * what it leaves behind. Breaks are timed by counting frames. Input, report and survey stages are
 * checked through the battery report's Variables and the events log. Visualization is checked
 * through the files it saves and its buttons and dialogs, and pod initialization through the
 * message it shows and the stage that follows.
 */
using System.IO;
using System.Linq;
using RALNOFEN.Parameters;
using Stimuli;
using Stimuli.Pod;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Program.Tests.Battery.Panels;
using static Program.Tests.ProgramRun;

namespace Program.Tests.Battery
{
    public class StagePanelTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void BreakEndsAtItsTimeOrWaitsForContinue(bool automaticallyEnd)
        {
            using var run = Start();
            Run(run, Stage<BreakStageInfo>(b =>
            {
                b.BreakDuration = 3;
                b.AutomaticallyEndBreak = automaticallyEnd;
                b.AllowSkipBreak = false;
            }), Page("After"));
            var breakPanel = Shown<BreakPanelUI>();
            var skip = Field<Button>(breakPanel, "skipBreakButton");
            // AllowSkipBreak false keeps the skip button hidden while the break runs.
            Assert.False(skip.gameObject.activeSelf);

            // The break of duration 3 must still be showing after the first 120 frames, and must
            // be over or waiting by 240.
            run.Frames(60 * 2);
            Assert.Null(Instructions());
            run.Frames(60 * 2);

            if (!automaticallyEnd)
            {
                // Without automatic end the break waits: the skip button comes back labelled
                // Continue and must be clicked.
                Assert.Null(Instructions());
                Assert.True(skip.gameObject.activeSelf);
                Assert.Equal("Continue", skip.GetComponentInChildren<Text>().text);
                skip.onClick.Invoke();
                run.Frames(5);
            }
            Assert.Equal("After", Instructions());
            Assert.True(run.Errors.Count == 0, string.Join("\n----\n", run.Errors));
        }

        [Fact]
        public void BreakTakesItsTextsFromTheBreakConfiguration()
        {
            using var run = Start();
            Run(run,
                Stage<ConfigurationStageInfo>(c => c.BatteryStageConfiguration = new BreakPanelUI.ConfigurationOptions
                {
                    BreakText = "Rest now", SkipBreakText = "Go on", QuitButtonText = "Stop"
                }),
                Stage<BreakStageInfo>(b => b.AllowSkipBreak = true));

            var breakPanel = Shown<BreakPanelUI>();
            // The break shows the configured texts: Rest now as its text and Go on on the skip
            // button.
            Assert.Equal("Rest now", Field<Text>(breakPanel, "breakText").text);
            Assert.Equal("Go on", Field<Button>(breakPanel, "skipBreakButton").GetComponentInChildren<Text>().text);
        }

        [Theory]
        [InlineData("int", "7", "7")]
        [InlineData("double", "2.5", "2.5")]
        [InlineData("string", "abc", "\"abc\"")]
        [InlineData("bool", null, "true")]
        [InlineData("List<double>", "1,2.5", "[1,2.5]")]
        [InlineData("List<double>", "1,2.5,", "[1,2.5]")]
        public void EnteredValuesBecomeBatteryVariablesOfTheirType(string type, string entered, string json)
        {
            using var run = Start();
            // An extern of the given type, with nothing before it to set it, makes the program ask
            // for it before the page.
            Run(run, Script("extern " + type + " v;\nvoid Run()\n{\n}"), Page("After"));

            var input = Shown<InputPanelUI>();
            var area = Field<GameObject>(input, "widgetArea");
            if (entered == null)
            {
                // A bool is entered with a toggle rather than a text field, hence the null entry.
                area.GetComponentsInChildren<Toggle>().Single().isOn = true;
            }
            else
            {
                area.GetComponentsInChildren<InputField>().Single().onEndEdit.Invoke(entered);
            }
            Click(input, "continueButton");
            run.Frames(5);

            Assert.Equal("After", Instructions());
            // ToString gives the value as JSON, so a string comes back quoted and a list
            // bracketed.
            Assert.Equal(json, Globals(run)["v"].ToString());
            // Filling in the unsatisfied variable is the single event logged.
            Assert.Contains("Unsatisfied Variables", BatteryEvents(run).Single());
        }

        [Fact]
        public void ReportShowsTheValuesOfBatteryVariables()
        {
            using var run = Start();
            var report = Stage<ReportStageInfo>(r => r.HeaderText = "Results");
            report.Elements.Add(new ReportStageElement { Key = "score", LabelText = "Score" });
            // The script sets score before the report reads it.
            Run(run, Script("global int score = 0;\nvoid Run()\n{\n    score = 6 + 1;\n}"), report, Page("After"));

            var panel = Shown<ReportPanelUI>();
            Assert.Equal("Results", Field<Text>(panel, "titleText").text);
            var texts = Field<GameObject>(panel, "widgetArea").GetComponentsInChildren<Text>().Select(t => t.text).ToList();
            // The value's text follows its label, which gets a colon, so 6 + 1 shows as 7.
            Assert.Equal("7", texts[texts.IndexOf("Score:") + 1]);
            Click(panel, "continueButton");
            run.Frames(5);
            Assert.Equal("After", Instructions());
        }

        [Fact]
        public void SurveyResponseIsSavedInItsVariableAndLogged()
        {
            using var run = Start();
            Run(run, Stage<SurveyStageInfo>(s =>
            {
                s.HeaderText = "Mood";
                s.QuestionText = "How do you feel?";
                s.ResponseVariable = "mood";
            }), Page("After"));

            var survey = Shown<SurveyPanelUI>();
            Assert.Equal("How do you feel?", Field<Text>(survey, "questionText").text);
            Click(survey, "response4Button");
            run.Frames(5);

            Assert.Equal("After", Instructions());
            // Pressing response4Button stores 4 in mood and logs it as the Response.
            Assert.Equal(4, Globals(run)["mood"].AsInteger);
            string line = BatteryEvents(run).Single();
            Assert.Contains("|Mood|", line);
            Assert.Contains("\"Response\":4", line);
        }

        [Fact]
        public void VisualizationRendersTheStimulusPlotsSavesThemAndCloses()
        {
            using var run = Start();
            // Opened straight through BatteryManager, without a battery.
            BatteryManager.VisualizeAssessment(Assessments.Noise(), run.Menu);
            run.Frames(5);
            var panel = Shown<VisualizationPanelUI>();
            var play = Field<Button>(panel, "playButton");

            // The test waits for play to become interactable before looking at the plots.
            Assert.True(run.Until(() => play.interactable, 3000));
            // Some component must sit below the widget area besides those on its own object.
            Assert.NotEmpty(Field<GameObject>(panel, "visualizationWidgetArea").GetComponentsInChildren<Component>()
                .Where(c => c.gameObject != Field<GameObject>(panel, "visualizationWidgetArea")));
            Click(panel, "saveWavButton");
            var saved = Directory.GetFiles(run.DataFolder, "*", SearchOption.AllDirectories).Select(Path.GetFileName).ToList();
            // Saved files take their names from the assessment's name, Noise.
            Assert.Contains("Noise_Target.wav", saved);
            Assert.Contains("Noise_Standard.wav", saved);
            Assert.Contains("Noise.json", saved);

            Click(panel, "simulateParametersButton");
            // Simulated parameters start at trial 1; a simulated correct answer moves to trial 2
            // once play is ready again.
            Assert.StartsWith("Trial: 1", Field<Text>(panel, "parameterText1").text);
            Click(panel, "simulateCorrectButton");
            Assert.True(run.Until(() => play.interactable, 3000));
            Assert.StartsWith("Trial: 2", Field<Text>(panel, "parameterText1").text);
            var plotType = Field<Dropdown>(panel, "plotTypeDropdown");
            // Picks the last plot type in the dropdown.
            plotType.value = plotType.options.Count - 1;
            Click(panel, "playButton");
            run.Frames(5);
            // The clip player must have played at least one frame.
            Assert.True(Field<RALNOFEN.Audio.RALNOFENClipPlayer>(panel, "clipPlayer").PlayedFrames > 0);

            // Closing must leave no errors from the whole visualization.
            Click(panel, "closeButton");
            run.Frames(5);
            Assert.True(run.Errors.Count == 0, string.Join("\n----\n", run.Errors));
        }

        // A task that plays the target alone (here the dial) saves that one interval.
        [Fact]
        public void VisualizationOfATargetOnlyTaskSavesItsTarget()
        {
            using var run = Start();
            var assessment = Auditory.AuditoryTask.Assessment(new global::Stimuli.Dial.DialTask { Algorithm = new RALNOFEN.Parameters.Algorithms.FixedCollection.FixedCollectionAlgorithm { Trials = 2 } },
                Auditory.AuditoryTask.Noise());
            BatteryManager.VisualizeAssessment(assessment, run.Menu);
            run.Frames(5);
            var panel = Shown<VisualizationPanelUI>();
            Assert.True(run.Until(() => Field<Button>(panel, "playButton").interactable, 3000));

            Click(panel, "saveWavButton");
            var saved = Directory.GetFiles(run.DataFolder, "Auditory*", SearchOption.AllDirectories).Select(Path.GetFileName).ToList();
            // The ordinal sort puts the json file first, and no standard wav is saved.
            Assert.Equal(new[] { "Auditory.json", "Auditory_Target.wav" }, saved.OrderBy(f => f, System.StringComparer.Ordinal));
            Assert.Empty(run.Errors);
        }

        // A stimulus built in the background that fails: the first scene's monitor hands its error to the panel, which shows it.
        [Fact]
        public void VisualizationOfAStimulusThatFailsToBuildShowsTheError()
        {
            using var run = Start();
            var assessment = Assessments.Noise();
            // The white noise is replaced by an import of a file named missing.wav.
            assessment.StimulusCollection.Stimuli[0] = new global::Stimuli.Custom.CustomImportStimulus
            {
                ImportScheme = new global::Stimuli.Custom.FixedImportScheme { Value = "missing.wav", StandardBehavior = new MirroredStandardBehavior<string>() }
            };
            // Rebuilt after the stimulus is swapped.
            assessment.BuildPartialPropertyGroup();
            BatteryManager.VisualizeAssessment(assessment, run.Menu);

            // The thread pool, which earlier tests' work can hold up, builds both intervals: the frames wait until it has, as
            // the host's frames do by their pace, so the monitor reads the errors once they are all there.
            StimulusCollectionRenderer sound = null;
            Assert.True(run.Until(() => Shown<VisualizationPanelUI>() is VisualizationPanelUI panel && (sound = Field<StimulusCollectionRenderer>(panel, "stimCollection")) != null, 60));
            // SpinUntil's timeout is in milliseconds: it waits up to 30 seconds of wall time with
            // no frames run.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => sound.SoundReady(0) && sound.SoundReady(1), 30000));
            // Once both intervals are built, the failure shows as a Stimulus Error dialog whose
            // text starts with the WAV load message.
            Assert.True(run.Until(() => RALNOFEN.UI.Dialogs.ModalDialog.Instance.IsShowing, 3000));
            Assert.Equal("Stimulus Error", RALNOFEN.UI.Dialogs.ModalDialog.Instance.Title);
            Assert.StartsWith("Unable to load WAV file: ", RALNOFEN.UI.Dialogs.ModalDialog.Instance.Text);
        }

        // The pod is looked for on the port saved by the last pod calibration (none saved: no pod).
        [Theory]
        [InlineData(true, null, "Initialization Failed\n\nAborting Battery", null)]
        [InlineData(false, null, "Initialization Failed\n\nContinuing Without Pod", "After")]
        [InlineData(true, PodManager.PodPort, "Initialization Successful", "After")]
        public void PodInitializationConnectsThePodOrAbortsOrGoesOnAsTheStageRequires(bool requirePod, string savedPort, string message, string next)
        {
            using var run = Start();
            if (savedPort != null)
            {
                RALNOFEN.Users.PlayerData.GlobalData.SetString("PodPort", savedPort);
            }
            Run(run, Stage<PodInitializationStageInfo>(p => p.RequirePod = requirePod), Page("After"));

            // The message and the page that follows depend on RequirePod and the saved port: with
            // none saved, the panel shows Aborting Battery or Continuing Without Pod.
            var panel = Shown<Pod.PodInitializationPanelUI>();
            var continueButton = Field<Button>(panel, "continueButton");
            Assert.True(run.Until(() => continueButton.gameObject.activeSelf, 600));
            Assert.Equal(message, Field<Text>(panel, "messageText").text);
            continueButton.onClick.Invoke();
            run.Frames(5);

            // Aborting the battery leaves no page on screen, so next is null.
            Assert.Equal(next, Instructions());
            // The pod counts as initialized only in the case with a saved port.
            Assert.Equal(savedPort != null, PodManager.Initialized);
        }
    }
}
