/*
 * Runs the yes/no, open-interval, custom-selection and dial engines end to end, each on a fixed
 * trial count so the run stops after that many answers. Each test presses the engine's buttons,
 * waits for the battery to end, and checks one column of the trial log for each answer.
 */
using System.Linq;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms.FixedCollection;
using RALNOFEN.Parameters.Algorithms.FixedPresentation;
using Stimuli;
using Stimuli.Dial;
using Stimuli.OpenInterval;
using Stimuli.YesNo;
using UnityEngine.UI;
using Xunit;
using static Program.Tests.Auditory.AuditoryTask;
using static Program.Tests.ProgramRun;

namespace Program.Tests.Auditory
{
    public class YesNoOpenDialTests
    {
        [Fact]
        public void YesNoRunLogsEachAnswerAndEndsWhenTheAlgorithmIsDone()
        {
            using var run = new ProgramRun();
            // With catch trials off and three fixed trials, the three answers below give exactly
            // three rows.
            var task = new YesNoTask { CatchTrialScheme = new CatchTrialsOff(), Algorithm = new FixedPresentationAlgorithm { Trials = 3 } };
            AssessmentInfo assessment = Assessment(task, Noise());
            // HideButtons is set after Assessment is built, on the same task object the run uses,
            // so the yes and no buttons stay available to press.
            task.HideButtons = false;
            var engine = Run<YesNoTaskEngine>(run, assessment);

            foreach (string answer in new[] { "yesButton", "noButton", "yesButton" })
            {
                Answer(run, Field<Button>(engine, answer));
            }
            Assert.True(run.Until(BatteryEnded, 3000), "the battery did not end");

            string[][] trials = Log(run);
            // Yes is logged as 1 and no as 0, in answer order, while column 2 stays 0 on every
            // row.
            Assert.Equal(new[] { "1", "0", "1" }, trials.Select(t => t[1]));
            Assert.All(trials, t => Assert.Equal("0", t[2]));
            Assert.Contains(BatteryLog(run), l => l.StartsWith("Assessment|"));
        }

        [Fact]
        public void OpenIntervalRunCountsPressesInTheWindowAsHits()
        {
            using var run = new ProgramRun();
            var task = new OpenIntervalTask { Algorithm = new FixedPresentationAlgorithm { Trials = 2 }, ResponseTimeInterval = 500 };
            var engine = Run<OpenIntervalTaskEngine>(run, Assessment(task, Noise()));

            // Press during the first presentation, let the second one pass
            Assert.True(run.Until(() => Field<bool>(engine, "windowOpen"), 3000), "nothing presented");
            Press(Field<Button>(engine, "responseButton"));
            Assert.True(run.Until(BatteryEnded, 3000), "the battery did not end");

            string[][] trials = Log(run);
            // Only the first trial, pressed while its window was open, counts as a hit; the
            // second, left alone, logs 0.
            Assert.Equal(new[] { "1", "0" }, trials.Select(t => t[4]));
            Assert.Contains(BatteryLog(run), l => l.StartsWith("Assessment|"));
        }

        [Fact]
        public void CustomSelectionRunLogsTheChosenButtonOfEachTrial()
        {
            using var run = new ProgramRun();
            var task = new CustomSelectionTask { Algorithm = new FixedCollectionAlgorithm { Trials = 2 } };
            var engine = Run<CustomSelectionTaskEngine>(run, Assessment(task, Noise()));

            Answer(run, Field<Button>(engine, "button2"));
            Answer(run, Field<Button>(engine, "button1"));
            Assert.True(run.Until(BatteryEnded, 3000), "the battery did not end");

            // The logged choice is one below the button's number: button2 gives 1 and button1
            // gives 0.
            Assert.Equal(new[] { "1", "0" }, Log(run).Select(t => t[3]));
            // Unlabelled buttons are not offered
            Assert.False(Field<Button>(engine, "button3").gameObject.activeSelf);
        }

        [Fact]
        public void DialRunLogsTheStepEachAnswerIsSubmittedAt()
        {
            using var run = new ProgramRun();
            var task = new DialTask { Algorithm = new FixedCollectionAlgorithm { Trials = 2 } };
            var engine = Run<DialTaskEngine>(run, Assessment(task, Noise()));

            // Each entry is how many times increase is pressed before submit; the log expects 2
            // and then 0, so the dial starts again from 0 on each trial.
            foreach (int ups in new[] { 2, 0 })
            {
                var submit = Field<Button>(engine, "submitButton");
                // Waited for again on each trial, since the submit moves the engine on to the next
                // one.
                Assert.True(run.Until(() => Playing(engine) && CanPress(submit), 3000), "nothing played");
                for (int i = 0; i < ups; i++) Press(Field<Button>(engine, "increaseButton"));
                Answer(run, submit);
            }
            Assert.True(run.Until(BatteryEnded, 3000), "the battery did not end");

            string[][] trials = Log(run);
            Assert.Equal(new[] { "2", "0" }, trials.Select(t => t[3]));
        }
    }
}
