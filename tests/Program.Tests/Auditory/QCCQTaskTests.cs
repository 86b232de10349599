/*
 * Opens the QCCQ window over a running instructions stage and begins it with a four-interval
 * assessment. It always presses choice 1 for three trials, then checks that each logged choice is
 * scored against that trial's target.
 */
using System.Linq;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms.FixedPresentation;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Panels;
using Stimuli;
using UnityEngine.UI;
using Xunit;
using static Program.Tests.Auditory.AuditoryTask;
using static Program.Tests.ProgramRun;

namespace Program.Tests.Auditory
{
    public class QCCQTaskTests
    {
        // No task type opens the QCCQ window: it is opened as MenuManager opens a task's window, within a running battery
        [Fact]
        public void QccqRunScoresEachChoiceAgainstTheTargetAndEndsTheStage()
        {
            using var run = new ProgramRun();
            var task = new FourInterval();
            AssessmentInfo assessment = Assessment(task, Noise());
            task.Algorithm = new FixedPresentationAlgorithm { Trials = 3 };
            // An instructions stage starts a battery. The 60 frames give it time to come up before
            // the QCCQ window is pushed over it.
            BatteryManager.RunTestBatteryStage(new[] { new InstructionsStageInfo("QCCQ", "") }, run.Menu);
            run.Frames(60);
            run.Menu.SetWindowState(MenuManager.WindowState.QCCQTask, ShowPanelMode.PUSH,
                initializationCallback: scene => scene.GetMonoBehaviour<QCCQTaskEngine>().BeginTask(assessment, new GlobalRuntimeContext()));
            QCCQTaskEngine engine = null;
            // The assessment field is set once BeginTask has run.
            Assert.True(run.Until(() => (engine = run.Find<QCCQTaskEngine>()) != null && Field<object>(engine, "assessment") != null, 3000));

            for (int i = 0; i < 3; i++)
            {
                Answer(run, Field<Button>(engine, "choice1Button"));
            }
            Assert.True(run.Until(BatteryEnded, 3000), "the battery did not end");

            string[][] trials = Log(run);
            Assert.Equal(3, trials.Length);
            // Column 3 is the choice, which is always 0 because choice 1 is pressed.
            Assert.All(trials, t => Assert.Equal("0", t[3]));
            // The score in column 4 is 1 only when the target in column 2 is 0; a target of 2
            // gives 0.
            Assert.All(trials, t => Assert.Equal(t[2] == "0" ? "1" : "0", t[4]));
        }
    }
}
