/*
 * Runs the four-interval task in each interval style for three fixed trials, answered right,
 * wrong, then right. It clicks the style's interval buttons, which it finds by field name, and
 * checks the scores and record names in the task log and the assessment record in the battery log.
 */
using System.Linq;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms.FixedPresentation;
using Stimuli;
using Stimuli.Synthesized;
using Xunit;
using static Program.Tests.Auditory.AuditoryTask;
using static Program.Tests.ProgramRun;

namespace Program.Tests.Auditory
{
    public class QAAQTaskTests
    {
        /// <summary>
        /// The algorithm is set after Assessment has built the property group, so the group is
        /// built again to include it.
        /// </summary>
        private static AssessmentInfo FourIntervalAssessment(RALNOFEN.Parameters.Algorithms.IBinaryOutcomeAlgorithm algorithm, IntervalStyle style = IntervalStyle.Sterile)
        {
            var task = new FourInterval { IntervalStyle = style };
            AssessmentInfo assessment = Assessment(task, Noise());
            task.Algorithm = algorithm;
            assessment.BuildPartialPropertyGroup();
            return assessment;
        }

        // Answers each trial when the response is open on the buttons of the style: the target interval, or the other one
        private static void Answer(ProgramRun run, QAAQTaskEngine engine, string style, bool correct)
        {
            var first = Field<PsuedoButton>(engine, $"alt1{style}Button");
            // The first button's interactable field becomes true when the response window opens.
            Assert.True(run.Until(() => Field<bool>(first, "interactable"), 3000), "no response asked");
            bool targetIsFirst = Field<object>(engine, "targetTrial").ToString() == "Alt1";
            // Picks the first button when its being the target matches the wanted answer; for
            // example, a target of Alt2 with correct false clicks the first button, a wrong
            // answer.
            Click(targetIsFirst == correct ? first : Field<PsuedoButton>(engine, $"alt2{style}Button"));
        }

        /// <summary>
        /// The string is the infix of the button field names: the sterile style uses plain
        /// alt1Button and alt2Button.
        /// </summary>
        [Theory]
        [InlineData(IntervalStyle.Sterile, "")]
        [InlineData(IntervalStyle.Cartoon, "Fun")]
        [InlineData(IntervalStyle.Stylish, "Stylish")]
        public void FourIntervalRunLogsEachAnswerAndEndsWhenTheAlgorithmIsDone(IntervalStyle style, string buttons)
        {
            using var run = new ProgramRun();
            var engine = Run<QAAQTaskEngine>(run, FourIntervalAssessment(new FixedPresentationAlgorithm { Trials = 3 }, style));

            Answer(run, engine, buttons, true);
            Answer(run, engine, buttons, false);
            Answer(run, engine, buttons, true);
            Assert.True(run.Until(BatteryEnded, 3000), "the battery did not end");

            string[][] trials = Log(run);
            // Column 4 holds each trial's score.
            Assert.Equal(new[] { "1", "0", "1" }, trials.Select(t => t[4]));
            Assert.All(trials, t => Assert.Equal("IntervalTrial", t[0]));
            Assert.Contains(BatteryLog(run), l => l.StartsWith("Assessment|"));
        }
    }
}
