/*
 * Runs a CRM grid assessment of two fixed trials from start to end. It writes the CRM corpus,
 * starts the task the way the editor's test button does and presses the go button. It then answers
 * one trial correctly and one wrongly, reading the target the renderer chose, and checks the task
 * log and the battery log. GridButton and AnswerTrial reach the engine's private rows and buttons
 * by field name, so they depend on those names and on Rows following the SelectionColor order.
 */
using System.Linq;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms.FixedPresentation;
using Stimuli;
using Stimuli.SpatialRelease;
using UnityEngine.UI;
using Xunit;
using static Program.Tests.Auditory.AuditoryTask;
using static Program.Tests.ProgramRun;

namespace Program.Tests.Auditory
{
    public class CrmGridTests
    {
        /// <summary>
        /// Indexed by (int)SelectionColor, so the entries must stay in the order of the color
        /// values.
        /// </summary>
        private static readonly string[] Rows = { "blueButtons", "redButtons", "whiteButtons", "greenButtons" };

        private static Button GridButton(SpatialReleaseEngine engine, SelectionColor color, SelectionNumber number)
        {
            object row = Field<object>(engine, Rows[(int)color]);
            return Field<Button[]>(row, "buttons")[(int)number];
        }

        // The listener presses the color and number the target talker said, or the next number when wrong
        private static void AnswerTrial(ProgramRun run, SpatialReleaseEngine engine, bool correct)
        {
            var renderer = Field<SpatialReleaseRenderer>(engine, "spatialReleaseStim");
            // The grid is taken to be open once its first button can be pressed; only then is the
            // target read, so it belongs to the trial being answered.
            Assert.True(run.Until(() => CanPress(GridButton(engine, SelectionColor.Blue, SelectionNumber._1)), 3000), "the grid was not offered");
            SpatialReleaseTrackInfo target = renderer.GetTargetTrackInfo();
            // Assumes eight numbers per row: a target at index 7 wraps to index 0, so the wrong
            // answer is still on the grid and never equals the target.
            SelectionNumber number = correct ? target.number : (SelectionNumber)(((int)target.number + 1) % 8);
            Answer(run, GridButton(engine, target.color, number));
        }

        [Fact]
        public void CrmGridRunLogsEachAnswerAndEndsWhenTheAlgorithmIsDone()
        {
            using var run = new ProgramRun();
            WriteCrmModule();
            var task = new CRMGrid { Algorithm = new FixedPresentationAlgorithm { Trials = 2 } };
            var engine = Run<SpatialReleaseEngine>(run, Assessment(task, CrmSentence()));

            // The run waits for the go button
            Assert.True(run.Until(() => Field<object>(engine, "taskState").ToString() == "AwaitingStartSignal", 300));
            Answer(run, Field<Button>(engine, "goButton"));
            AnswerTrial(run, engine, true);
            AnswerTrial(run, engine, false);
            Assert.True(run.Until(BatteryEnded, 3000), "the battery did not end");

            string[][] trials = Log(run);
            Assert.Equal(new[] { "SRTrial", "SRTrial" }, trials.Select(t => t[0]));
            // Column 7 scores each trial: 1 for the correct first answer, 0 for the wrong second
            // one.
            Assert.Equal(new[] { "1", "0" }, trials.Select(t => t[7]));
            Assert.Contains(BatteryLog(run), l => l.StartsWith("Assessment|"));
        }
    }
}
