/*
 * Runs the dichotic sentences and digit sequence tasks for two fixed trials each, answering the
 * first correctly and the second wrongly. It writes the module's sound files, reads each trial's
 * targets from the renderer, presses the matching buttons and checks the scores in the task log
 * and the battery's assessment record.
 */
using System.Linq;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms.FixedPresentation;
using Stimuli;
using Stimuli.DichoticSentences;
using Stimuli.DigitSequence;
using UnityEngine.UI;
using Xunit;
using static Program.Tests.Auditory.AuditoryTask;
using static Program.Tests.ProgramRun;

namespace Program.Tests.Auditory
{
    public class SentenceDigitTests
    {
        [Fact]
        public void DichoticSentencesRunScoresTheTwoSentencesHeard()
        {
            using var run = new ProgramRun();
            WriteDsiModule();
            var task = new DSITask { Algorithm = new FixedPresentationAlgorithm { Trials = 2 } };
            var engine = Run<DichoticSentencesTaskEngine>(run, Assessment(task, new DichoticSentencesStimulus()));
            var buttons = Field<Button[]>(engine, "taskButtons");
            var renderer = Field<DichoticSentencesRenderer>(engine, "dichoticSentencesStim");

            // First trial: the two sentences played; second: one of them and another
            foreach (bool correct in new[] { true, false })
            {
                // Waits until every sentence button can be pressed.
                Assert.True(run.Until(() => buttons.All(CanPress), 3000), "no answer asked");
                int[] targets = renderer.GetTargets().ToArray();
                // The lowest of the six sentence indices that was not played; for example, targets
                // 0 and 2 give 1.
                int other = Enumerable.Range(0, 6).First(i => !targets.Contains(i));
                // The first target is pressed without waiting, and Answer presses the second and
                // waits for the task to take it.
                Press(buttons[targets[0]]);
                Answer(run, buttons[correct ? targets[1] : other]);
            }
            Assert.True(run.Until(BatteryEnded, 3000), "the battery did not end");

            // Column 4 scores each trial.
            Assert.Equal(new[] { "1", "0" }, Log(run).Select(t => t[4]));
            Assert.Contains(BatteryLog(run), l => l.StartsWith("Assessment|"));
        }

        [Fact]
        public void DigitSequenceRunScoresTheDigitsEntered()
        {
            using var run = new ProgramRun();
            WriteDigitsModule();
            var task = new DigitSequenceTask { Algorithm = new FixedPresentationAlgorithm { Trials = 2 } };
            var engine = Run<DigitSequenceEngine>(run, Assessment(task, new DigitSequenceStimulus()));
            var renderer = Field<DigitSequenceRenderer>(engine, "digitRenderer");
            var digitButtons = Field<Button[]>(engine, "digitButtons");

            // First trial: the digits heard; second: the last digit wrong
            foreach (bool correct in new[] { true, false })
            {
                Assert.True(run.Until(() => CanPress(digitButtons[0]), 3000), "no answer asked");
                int[] digits = renderer.GetSequence().ToArray();
                // The wrong entry raises the last digit by one modulo 10, so 9 becomes 0 and it
                // never matches.
                if (!correct) digits[digits.Length - 1] = (digits[digits.Length - 1] + 1) % 10;
                // All digits but the last are pressed; the last goes through Answer, which waits
                // until the task takes it.
                foreach (int digit in digits.Take(digits.Length - 1)) Press(digitButtons[digit]);
                Answer(run, digitButtons[digits.Last()]);
            }
            Assert.True(run.Until(BatteryEnded, 3000), "the battery did not end");

            Assert.Equal(new[] { "1", "0" }, Log(run).Select(t => t[4]));
            // One of the two trials was correct, so the assessment record counts one hit.
            Assert.Contains(BatteryLog(run), l => l.StartsWith("Assessment|") && l.Contains("\"Hits\":1"));
        }
    }
}
