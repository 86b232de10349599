using System.IO;
using System.Linq;
using Cognitive.MatrixReasoning;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Cognitive
{
    public class MatrixReasoningTests
    {
        // The items that the start unpacks, once it has.
        private static void Unpacked(ProgramRun run) => Assert.True(run.Until(() => RALNOFEN.Users.PlayerData.GlobalData.GetInt("MRVersion") == 3));

        // The module's items: a list "name,answer" per problem set and one image per item, in place of the unpacked ones.
        private static void WriteItems(ProgramRun run, string setFile, params string[] lines)
        {
            // Writing only after the unpacking lets these files replace the unpacked ones rather
            // than be replaced by them.
            Unpacked(run);
            string folder = Path.Combine(run.DataFolder, "PersistentData", "Modules", "MatrixReasoning");
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, setFile), lines);
            // One blank 4 by 4 PNG serves for every item, since only the file's presence matters.
            byte[] png = new Texture2D(4, 4).EncodeToPNG();
            foreach (string line in lines)
            {
                File.WriteAllBytes(Path.Combine(folder, line.Split(',')[0] + ".png"), png);
            }
        }

        // The eight answer buttons, in their order.
        private static Button[] Choices(MatrixReasoningEngine engine)
            => ProgramRun.Field<MatrixPanel>(engine, "responsePanel").GetComponentsInChildren<MatrixReasoningButton>()
                .Select(b => ProgramRun.Field<Button>(b, "button")).ToArray();

        // On a fresh data folder, with the items that the start unpacks (form A: 23 items, answers 1, 2, 3, ... made up).
        [Fact]
        public void AssessmentRunsFromBatteryAndLogsScore()
        {
            using var run = new ProgramRun();
            Unpacked(run);

            CognitiveRun.RunStage(run, new MatrixReasoningStageInfo { StageLabel = "MR", ShowTutorial = false, ShowEndingScore = true, FormNumber = 0 });
            var engine = run.Find<MatrixReasoningEngine>();
            Assert.NotNull(engine);
            var stats = ProgramRun.Field<MatrixReasoningStats>(engine, "statsPanel");

            ProgramRun.Click(stats, "continueButton"); // Begin (tutorial skipped: straight to the practice's instructions)
            ProgramRun.Click(stats, "continueButton"); // Begin Practice
            for (int item = 0; item < 6; item++)
            {
                Choices(engine)[item].onClick.Invoke();  // practice item: its answer (right)
                ProgramRun.Click(engine, "nextButton");  // the explanation
                ProgramRun.Click(engine, "nextButton");
            }
            ProgramRun.Click(stats, "continueButton"); // Begin Test
            run.Frames(5);
            Assert.All(ProgramRun.Field<Sprite[]>(engine, "tutorialImages"), Assert.NotNull);
            Choices(engine)[0].onClick.Invoke();         // item 1: answer 1 (right)
            ProgramRun.Click(engine, "nextButton");
            Choices(engine)[2].onClick.Invoke();         // item 2: answer 3 (wrong)
            // There are 22 presses: one after item 2, then one for each of items 3 to 23. The last
            // press brings up the submit dialog.
            for (int item = 2; item <= 23; item++)
            {
                ProgramRun.Click(engine, "nextButton");  // the rest unanswered
            }
            CognitiveRun.AnswerDialog(1);                // Submit
            run.Frames(5);

            string summary = Assert.Single(CognitiveRun.Events(run, "MatrixReasoning"));
            // One right, one wrong and 21 unanswered add up to form A's 23 items.
            Assert.EndsWith("|MSetA.txt|1|1|21", summary);
            Assert.NotEmpty(CognitiveRun.LogLines(run, "MatrixReasoningLog"));
            // Practice records carry stage 7.
            Assert.Contains(CognitiveRun.LogLines(run, "MatrixReasoningLog"), l => l.Split('|')[0] == "7");  // the practice's records
            Assert.Empty(run.Errors);
        }
    
        // After the tutorial pages, a practice with more than one error is followed by the second practice set, once.
        [Fact]
        public void PracticeWithErrorsIsRepeatedWithTheSecondSet()
        {
            using var run = new ProgramRun();
            WriteItems(run, "TutSet1.txt", "T.1,1", "T.2,1");
            WriteItems(run, "TutSet2.txt", "R.1,8");
            WriteItems(run, "MSetA.txt", "A.001,3");
            CognitiveRun.RunStage(run, new MatrixReasoningStageInfo { StageLabel = "MR", ShowTutorial = true, FormNumber = 0 });
            var engine = run.Find<MatrixReasoningEngine>();
            var stats = ProgramRun.Field<MatrixReasoningStats>(engine, "statsPanel");

            for (int page = 0; page < 7; page++)
            {
                ProgramRun.Click(stats, "continueButton");  // six tutorial pages, then the practice's instructions
            }
            for (int item = 0; item < 2; item++)
            {
                // Button index is the answer minus one, so index 4 is answer 5. That is wrong for
                // both items, whose answer is 1.
                Choices(engine)[4].onClick.Invoke();          // wrong
                ProgramRun.Click(engine, "nextButton");     // the explanation
                ProgramRun.Click(engine, "nextButton");
            }
            // Two errors is more than one, so the second set follows.
            ProgramRun.Click(stats, "continueButton");      // "a few errors": the practice again
            // Index 7 is answer 8, which is right for R.1.
            Choices(engine)[7].onClick.Invoke();
            ProgramRun.Click(engine, "nextButton");
            ProgramRun.Click(engine, "nextButton");
            // The second practice is not repeated, so the assessment follows.
            Assert.Equal("Assessment", ProgramRun.Field<object>(engine, "currentStage").ToString());

            // Practice records (stage 7): the first set's answer is 1, the second set's 8.
            string[] correct = CognitiveRun.LogLines(run, "MatrixReasoningLog").Select(l => l.Split('|')).Where(f => f[0] == "7").Select(f => f[3]).Distinct().ToArray();
            // Field 3 is zero-based: answer 1 is logged as "0" and answer 8 as "7".
            Assert.Equal(new[] { "0", "7" }, correct);
        }
    }
}
