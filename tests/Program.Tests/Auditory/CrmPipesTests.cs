/*
 * Runs a CRM pipes assessment from start to end. Each trial waits for ReadyToPlay, presses listen,
 * waits for FinishedPlaying, then presses a pipe chosen from the engine's correctButton field.
 * Trials go on past the two the algorithm sets until the solve button is offered. The grid is then
 * solved by pressing any pipe until the engine leaves the Solving state. The test checks the pipe
 * scores, the completion record, a single assessment record in the battery log and an empty error
 * list.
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
    public class CrmPipesTests
    {
        private static bool InState(PipesTaskEngine engine, params string[] states) => states.Contains(Field<object>(engine, "listenState").ToString());

        [Fact]
        public void CrmPipesRunLogsEachPipeAnsweredAndEndsAfterTheGrid()
        {
            using var run = new ProgramRun();
            WriteCrmModule();
            var task = new CRMPipes { Algorithm = new FixedPresentationAlgorithm { Trials = 2 } };
            var pipes = new SpatialReleasePipesStimulus
            {
                TargetProperties = new TargetCRMPipesTrack { TalkerSelection = new FixedTalker(), CallsignSelection = new FixedCallsign() },
                MaskingTrackA = new DisabledMaskingTrack(),
                MaskingTrackB = new DisabledMaskingTrack(),
            };
            var engine = Run<PipesTaskEngine>(run, Assessment(task, pipes));
            var pipeButtons = Field<Button[]>(engine, "pipeButtons");

            // Listen, then press the pipe the talker named (the right one, then a wrong one, then right ones), until solving is offered
            var solve = Field<Button>(engine, "solveButton");
            // Runs at least two trials, then continues until solve becomes pressable, so the
            // number of trials is decided by the task and not by the test.
            for (int trial = 0; trial < 2 || !CanPress(solve); trial++)
            {
                bool correct = trial != 1;
                Assert.True(run.Until(() => InState(engine, "ReadyToPlay"), 3000), "not ready to listen");
                Press(Field<Button>(engine, "listenButton"));
                Assert.True(run.Until(() => InState(engine, "FinishedPlaying"), 3000), "nothing played");
                int target = Field<int>(engine, "correctButton");
                // The wrong pipe is the lowest index that is neither the target nor a null slot;
                // pipeButtons can hold null entries.
                int pressed = correct ? target : Enumerable.Range(0, pipeButtons.Length).First(i => i != target && pipeButtons[i] != null);
                Press(pipeButtons[pressed]);
                Assert.True(run.Until(() => InState(engine, "ReadyToPlay"), 3000), "not ready to listen");
            }

            // Solve the grid: each press turns a pipe until the presses run out, then go on
            Press(solve);
            // Capped at 200 presses; one frame between presses lets the engine turn the pipe and
            // update its state.
            for (int i = 0; i < 200 && InState(engine, "Solving"); i++)
            {
                Press(pipeButtons.First(b => b != null));
                run.Frames(1);
            }
            // Either outcome is accepted because the presses are not aimed at a solution.
            Assert.True(InState(engine, "ShowingFailedState", "ShowingSolvedState"));
            Press(solve);
            Assert.True(run.Until(BatteryEnded, 3000), "the battery did not end");

            string[][] trials = Log(run).Where(t => t[0] == "PipesTrial").ToArray();
            // Column 9 scores the answer. Only the first two trials are checked, since any later
            // trials are all correct and their count varies.
            Assert.Equal(new[] { "1", "0" }, trials.Take(2).Select(t => t[9]));
            Assert.Contains(Log(run), t => t[0] == "PipesAlgorithmComplete");
            // Thirty extra frames give a duplicate assessment record time to appear before Single
            // counts the records.
            run.Frames(30);
            Assert.Single(BatteryLog(run), l => l.StartsWith("Assessment|"));
            Assert.Empty(run.Errors);
        }
    }
}
