/*
 * Checks task rules. The staircase is stepped directly, without running the program, and the level
 * it logs is compared with an expected pattern. The REABX, dial and missing-module tests run the
 * program and check the logs, the dial button and the error break.
 */
using System.Linq;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms.FixedCollection;
using RALNOFEN.Parameters.Algorithms.FixedPresentation;
using RALNOFEN.Parameters.Algorithms.SimpleStaircase;
using Stimuli;
using Stimuli.Dial;
using Stimuli.DichoticSentences;
using Stimuli.REABXTask;
using Stimuli.Synthesized;
using UnityEngine.UI;
using Xunit;
using static Program.Tests.Auditory.AuditoryTask;
using static Program.Tests.ProgramRun;

namespace Program.Tests.Auditory
{
    public class RuleTests
    {
        // The staircase steps the controlled level after its run of correct answers, and back after its run of wrong ones;
        // the value each trial is played at is what the task logs
        [Theory]
        [InlineData(2, 1, "TTFTTT", new[] { 0, 0, 1, 0, 0, 1, 1 })]
        [InlineData(1, 1, "TFFT", new[] { 0, 1, 0, -1, 0 })]
        [InlineData(3, 2, "TTTFFT", new[] { 0, 0, 0, 1, 1, 0, 0 })]
        public void StaircaseMovesTheLoggedLevelAsItsSettingsSay(int correctToStepUp, int incorrectToStepDown, string answers, int[] steps)
        {
            var task = new FourInterval();
            AssessmentInfo assessment = Assessment(task, new WhiteNoiseStimulus { StimulusDuration = new ControlledStimulusDuration() });
            var staircase = new SimpleStaircaseAlgorithm { CorrectToStepUp = correctToStepUp, IncorrectToStepDown = incorrectToStepDown, InitialStep = 0 };
            task.Algorithm = staircase;
            assessment.BuildPartialPropertyGroup();
            staircase.Initialize(0.5);
            assessment.InitializeAssessment();

            // levels[0] is logged before any answer, so steps has one more entry than answers.
            var levels = new System.Collections.Generic.List<string> { assessment.GetLoggedParameters().ToString() };
            foreach (char answer in answers)
            {
                staircase.SubmitTrialResult(answer == 'T');
                levels.Add(assessment.GetLoggedParameters().ToString());
            }

            // Compares every pair, so only which trials share a level is checked, not the values
            // or the direction. For 2, 1 and TTFTTT: the level is unchanged after one T, steps
            // after two, steps back after F, steps again after two more T, and holds after one
            // more T.
            for (int i = 0; i < steps.Length; i++)
            for (int j = 0; j < steps.Length; j++)
            {
                Assert.Equal(steps[i] == steps[j], levels[i] == levels[j]);
            }
        }

        // A block of intervals counts as one correct answer only when enough of its swipes are right
        [Theory]
        [InlineData(3, "100")]
        [InlineData(2, "0")]
        public void ReabxBlockPassesOnlyAtItsCorrectThreshold(int wrongFrom, string percentCorrect)
        {
            using var run = new ProgramRun();
            var task = new REABX { Algorithm = new FixedPresentationAlgorithm { Trials = 1, PercentCorrectKey = "Percent" } };
            var noise = Noise(100);
            AssessmentInfo assessment = Assessment(task, noise);
            ((FixedStimulusDuration)noise.StimulusDuration).StandardValue = 50;
            ((FixedPresentationAlgorithm)task.Algorithm).PercentCorrectKey = "Percent";
            // Three intervals per block with a threshold of 3 means every swipe in the block must
            // be right.
            task.TrialsPerBlock = 3;
            task.TargetsPerBlock = new FixedTargetsPerBlock { Value = 1 };
            task.CorrectTrialThreshold = 3;
            var engine = Run<SwipeTaskEngine>(run, assessment);

            var reabx = Field<IREABXTask>(engine, "reabxTask");
            string toward = "swipe" + reabx.SwipeTargetDirection + "Button";
            string away = toward == "swipeLeftButton" ? "swipeRightButton" : "swipeLeftButton";
            for (int i = 0; i < 3; i++)
            {
                // Waits until the response is open and an interval is sounding.
                Assert.True(run.Until(() => CanPress(Field<Button>(engine, "swipeUpButton")) && Playing(engine), 3000));
                var streams = Field<RALNOFEN.Audio.IBGCStream[]>(engine, "streams");
                // The interval is taken to be the target when its samples are the same reference
                // as those of stream 0.
                bool target = streams[Field<int>(engine, "currentInterval")].ChannelSamples == streams[0].ChannelSamples;
                // Swipes toward when the answer should be right and the interval is the target, or
                // when it should be wrong and the interval is not. With wrongFrom 2 the third
                // swipe is wrong, so the block fails and logs 0 percent.
                Answer(run, Field<Button>(engine, target == (i < wrongFrom) ? toward : away));
            }
            Assert.True(run.Until(BatteryEnded, 3000));

            string stage = BatteryLog(run).Single(l => l.StartsWith("Assessment|"));
            Assert.Contains("\"Key\":\"Percent\",\"Value\":" + percentCorrect, stage.Replace(" ", ""));
        }

        // The dial stops at the top of its range: further steps up are refused and the step up button is disabled
        [Fact]
        public void DialDoesNotStepPastItsRange()
        {
            using var run = new ProgramRun();
            var task = new DialTask { Algorithm = new FixedCollectionAlgorithm { Trials = 1 } };
            AssessmentInfo assessment = Assessment(task, Noise());
            task.StepRange = 3;
            var engine = Run<DialTaskEngine>(run, assessment);

            var up = Field<Button>(engine, "increaseButton");
            var submit = Field<Button>(engine, "submitButton");
            Assert.True(run.Until(() => Playing(engine) && CanPress(submit), 3000));
            // Up to five presses, which is more than the range, stopping once up can no longer be
            // pressed.
            for (int i = 0; i < 5 && CanPress(up); i++) Press(up);
            Assert.False(up.interactable);
            Answer(run, submit);
            Assert.True(run.Until(BatteryEnded, 3000));

            // Column 3 holds the dial position reached, which is 2 with StepRange 3.
            Assert.Equal("2", Log(run).Single()[3]);
        }

        // A task whose module is not downloaded does not start: the battery shows an error break instead
        [Fact]
        public void TaskWithoutItsModuleShowsAnErrorBreak()
        {
            using var run = new ProgramRun();
            // The DSI folder exists but holds no sentence files.
            ModuleFolder("DSI");
            BatteryManager.RunTestAssessment(Assessment(new DSITask(), new DichoticSentencesStimulus()), run.Menu);

            // Up to 600 frames for the break panel to appear.
            Assert.True(run.Until(() => run.Find<BreakPanelUI>() != null, 600), "no error break");
            Assert.Null(run.Find<DichoticSentencesTaskEngine>());
            Assert.Contains(run.Errors, e => e.Contains("Missing Module"));
        }
    }
}
