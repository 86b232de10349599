/*
 * Drives a swipe-response REABX run through one block and checks the trial log it leaves. Start
 * builds a fixed-presentation REABX assessment on a noise whose standard duration is set to 50,
 * then starts the engine. SwipeBlock answers each interval by swiping toward the target direction
 * or away from it. The test waits for the battery to end before reading the log.
 */
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms.FixedPresentation;
using Stimuli;
using Stimuli.REABXTask;
using UnityEngine.UI;
using Xunit;
using static Program.Tests.Auditory.AuditoryTask;
using static Program.Tests.ProgramRun;

namespace Program.Tests.Auditory
{
    public class SwipeTaskTests
    {
        // The target noise is longer than the standard one: a listener tells them apart by their length
        private static SwipeTaskEngine Start(ProgramRun run, int intervals, int targets, int threshold, int blocks)
        {
            // blocks becomes the algorithm's Trials, so with intervals 3 and blocks 1 the test
            // expects three logged rows.
            var task = new REABX { Algorithm = new FixedPresentationAlgorithm { Trials = blocks } };
            var noise = Noise(100);
            AssessmentInfo assessment = Assessment(task, noise);
            ((FixedStimulusDuration)noise.StimulusDuration).StandardValue = 50;
            task.TrialsPerBlock = intervals;
            task.TargetsPerBlock = new FixedTargetsPerBlock { Value = targets };
            task.CorrectTrialThreshold = threshold;
            return Run<SwipeTaskEngine>(run, assessment);
        }

        // Swipes each interval of the block: towards the target direction when it heard the target, or the other way when wrong
        private static void SwipeBlock(ProgramRun run, SwipeTaskEngine engine, int intervals, int wrongFrom = int.MaxValue)
        {
            var task = Field<IREABXTask>(engine, "reabxTask");
            string toward = "swipe" + task.SwipeTargetDirection + "Button";
            // Any direction other than Left gets the left button as its opposite.
            string away = toward == "swipeLeftButton" ? "swipeRightButton" : "swipeLeftButton";
            for (int i = 0; i < intervals; i++)
            {
                var up = Field<Button>(engine, "swipeUpButton");
                Assert.True(run.Until(() => CanPress(up) && Playing(engine), 3000), "no interval played");
                var streams = Field<IBGCStream[]>(engine, "streams");
                // Stream 0 is taken as the target: an interval counts as one when its
                // ChannelSamples equals stream 0's.
                bool target = streams[Field<int>(engine, "currentInterval")].ChannelSamples == streams[0].ChannelSamples;
                // Below wrongFrom, a target gets toward and a non-target gets away; from wrongFrom
                // on this flips, so wrongFrom 2 answers the third interval wrongly. The default of
                // int.MaxValue answers every interval correctly.
                Answer(run, Field<Button>(engine, target == (i < wrongFrom) ? toward : away));
            }
        }

        [Fact]
        public void ReabxRunLogsEachSwipeAndEndsAfterItsBlocks()
        {
            using var run = new ProgramRun();
            var engine = Start(run, intervals: 3, targets: 1, threshold: 3, blocks: 1);

            SwipeBlock(run, engine, 3);
            Assert.True(run.Until(BatteryEnded, 3000), "the battery did not end");

            string[][] trials = Log(run);
            Assert.Equal(3, trials.Length);
            Assert.Equal(1, trials.Count(t => t[2] == "1"));
            Assert.All(trials, t => Assert.Equal(t[2], t[3]));
            Assert.All(trials, t => Assert.Equal("1", t[4]));
            Assert.Contains(BatteryLog(run), l => l.StartsWith("Assessment|"));
        }
    }
}
