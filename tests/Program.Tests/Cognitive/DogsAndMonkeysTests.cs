/*
 * Runs the dogs-and-monkeys task through a one-stage battery and checks which stages run, when
 * practice repeats, how a timeout is logged and the summary score. Stage builds the settings, and
 * PlayStage answers each trial by reading which side's image is visible and whether it shows the
 * dog sprite. LoggedStages reads the stage number at the start of each record. Each test presses
 * the stats panel's play button once for the title before the stages begin.
 */
using System.Linq;
using Cognitive.DogsAndMonkeys;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Cognitive
{
    public class DogsAndMonkeysTests
    {
        /// <summary>
        /// The arguments are the practice rounds per side, the minimum correct answers for a
        /// practice to pass, and the counts of the two kinds of mixed rounds.
        /// </summary>
        private static DogsAndMonkeysStageInfo Stage(int practiceEachSide, int practiceMinCorrect, int mixedLeftTarget, int mixedRightNonTarget)
        {
            return new DogsAndMonkeysStageInfo
            {
                StageLabel = "DM", ShowEndingScore = true,
                NumPracticeRoundsEachSide = practiceEachSide, NumPracticeMinCorrect = practiceMinCorrect,
                NumMixedLeftTargetRounds = mixedLeftTarget, NumMixedRightNonTargetRounds = mixedRightNonTarget,
            };
        }

        // Presses the explanation's play button, then answers each trial as a person would: the shown animal decides the side
        // (a dog: its own side; a monkey: the other side).
        private static void PlayStage(ProgramRun run, DogsAndMonkeysEngine engine, params bool[] answersCorrect)
        {
            ProgramRun.Click(ProgramRun.Field<DogsAndMonkeysStats>(engine, "statsPanel"), "playButton");
            Image left = ProgramRun.Field<Image>(engine, "leftImage"), right = ProgramRun.Field<Image>(engine, "rightImage");
            Sprite dog = ProgramRun.Field<Sprite>(engine, "targetSprite");
            foreach (bool correct in answersCorrect)
            {
                // A trial is on screen once either image is visible (alpha above 0), within 600
                // frames.
                Assert.True(run.Until(() => left.color.a > 0 || right.color.a > 0, 600));
                bool shownRight = right.color.a > 0;
                bool isDog = (shownRight ? right : left).sprite == dog;
                // The right-side answer is isDog == shownRight, and comparing that with correct
                // flips it for a wrong answer. For example, a monkey on the left gives false ==
                // false, so a correct answer presses right and a wrong one presses left.
                bool pressRight = (isDog == shownRight) == correct;
                ProgramRun.Click(engine, pressRight ? "rightButton" : "leftButton");
            }
        }

        private static int[] LoggedStages(ProgramRun run)
            => CognitiveRun.LogLines(run, "DogsAndMonkeys").Select(l => int.Parse(l.Split('|')[0])).ToArray();

        [Fact]
        public void TaskRunsFromBatterySkippingEmptyStagesAndLogsLastStageScore()
        {
            using var run = new ProgramRun();
            // One practice round per side gives two trials per practice stage, and both must be
            // right. One left-target plus one right-non-target round gives two mixed trials.
            CognitiveRun.RunStage(run, Stage(1, 2, 1, 1));
            var engine = run.Find<DogsAndMonkeysEngine>();

            ProgramRun.Click(ProgramRun.Field<DogsAndMonkeysStats>(engine, "statsPanel"), "playButton"); // title
            PlayStage(run, engine, true, true);   // dogs practice
            PlayStage(run, engine, true, true);   // monkeys practice
            PlayStage(run, engine, true, false);  // mixed (dogs, monkeys and mixed practice have no rounds)

            Assert.Equal("Done", ProgramRun.Field<object>(engine, "currentStage").ToString());
            string summary = Assert.Single(CognitiveRun.Events(run, "DogsAndMonkeys"));
            // The last three fields count the last stage's right, wrong and unanswered trials:
            // here 1, 1 and 0 for the mixed answers true and false.
            Assert.EndsWith("|1|1|0", summary);
            // Stages 2, 4 and 7 each log two records, one per trial.
            Assert.Equal(new[] { 2, 2, 4, 4, 7, 7 }, LoggedStages(run));
            Assert.Empty(run.Errors);
        }

        [Fact]
        public void PracticeBelowMinimumCorrectIsRepeated()
        {
            using var run = new ProgramRun();
            // With no mixed rounds, the task is done once both practices pass.
            CognitiveRun.RunStage(run, Stage(1, 2, 0, 0));
            var engine = run.Find<DogsAndMonkeysEngine>();

            ProgramRun.Click(ProgramRun.Field<DogsAndMonkeysStats>(engine, "statsPanel"), "playButton");
            // One right answer of two is below the minimum of 2.
            PlayStage(run, engine, true, false);  // 1 of 2: dogs practice again
            PlayStage(run, engine, true, true);
            PlayStage(run, engine, false, true);  // monkeys practice again
            PlayStage(run, engine, true, true);

            // Both practices ran twice, at two records per run.
            Assert.Equal(new[] { 2, 2, 2, 2, 4, 4, 4, 4 }, LoggedStages(run));
            Assert.Equal("Done", ProgramRun.Field<object>(engine, "currentStage").ToString());
        }

        [Fact]
        public void UnansweredTrialTimesOutAsNoResponse()
        {
            using var run = new ProgramRun();
            // There is no practice and a single mixed left-target trial, so the second press
            // starts that trial and nothing answers it.
            CognitiveRun.RunStage(run, Stage(0, 0, 1, 0));
            var engine = run.Find<DogsAndMonkeysEngine>();

            ProgramRun.Click(ProgramRun.Field<DogsAndMonkeysStats>(engine, "statsPanel"), "playButton");
            ProgramRun.Click(ProgramRun.Field<DogsAndMonkeysStats>(engine, "statsPanel"), "playButton");
            Assert.True(run.Until(() => CognitiveRun.Events(run, "DogsAndMonkeys").Length > 0, 60 * 20));

            Assert.EndsWith("|0|0|1", CognitiveRun.Events(run, "DogsAndMonkeys")[0]);
            // The unanswered trial's fifth field is logged as -1.
            Assert.Equal("-1", CognitiveRun.LogLines(run, "DogsAndMonkeys")[0].Split('|')[4]);
        }
    }
}
