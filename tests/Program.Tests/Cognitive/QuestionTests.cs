/*
 * Drives the questionnaire task through a battery of one single-choice question followed by a
 * two-question multi stage, shown either as a grid or one question at a time, and checks what each
 * stage logs. Each test starts a ProgramRun and reads the engine's private fields by name to reach
 * its continue button, question text and answer objects. It presses answers through their Button
 * listeners and waits on frames for the UI to catch up. Logged answers come back from the
 * "QuestionnaireTask" events, one JSON array per stage.
 */
using System.Collections.Generic;
using System.Linq;
using ACT.Question;
using LightJson;
using LightJson.Serialization;
using RALNOFEN.Parameters;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Cognitive
{
    public class QuestionTests
    {
        /// <summary>
        /// The title passed in decides which of the two answers the check type counts as correct:
        /// "B" makes Banana right and "A" makes it wrong.
        /// </summary>
        private static QuestionSingleStageInfo Single(string correctTitle) => new QuestionSingleStageInfo
        {
            StageLabel = "Q1", TitleText = "Question", QuestionText = "Which?",
            Answers = new List<AnswerStageElement>
            {
                new AnswerStageElement { AnswerTitle = "A", AnswerText = "Apple" },
                new AnswerStageElement { AnswerTitle = "B", AnswerText = "Banana" },
            },
            AnswerCheckType = new CorrectAnswerCheckType { CorrectAnswerTitle = correctTitle },
        };

        /// <summary>
        /// Questions and answers share one list, and every question is offered the same three
        /// answers; the grid flag chooses between rows shown together and questions shown one after
        /// another.
        /// </summary>
        private static QuestionMultiStageInfo Multi(bool grid) => new QuestionMultiStageInfo
        {
            StageLabel = "Q2", TitleText = "Questions", GridLayout = grid, GridInstructions = "Rate each",
            QuestionsAndAnswers = new List<CommonPropertyGroup>
            {
                new MultiQuestionStageElement { QuestionTitle = "Sleep", QuestionText = "How did you sleep?" },
                new MultiQuestionStageElement { QuestionTitle = "Mood", QuestionText = "How do you feel?" },
                new MultiAnswerStageElement { AnswerTitle = "1", AnswerText = "Bad" },
                new MultiAnswerStageElement { AnswerTitle = "2", AnswerText = "Fine" },
                new MultiAnswerStageElement { AnswerTitle = "3", AnswerText = "Good" },
            },
        };

        /// <summary>
        /// Column 5 of each pipe-separated event holds the stage's answers as JSON; the tests rely
        /// on events coming in stage order, so [0] is the single question and [1] the multi stage.
        /// </summary>
        private static JsonArray[] Answers(ProgramRun run)
            => CognitiveRun.Events(run, "QuestionnaireTask").Select(l => JsonReader.Parse(l.Split('|')[5]).AsJsonArray).ToArray();

        /// <summary>
        /// Goes through the first Button under the answer object, so the press runs the same
        /// onClick listeners a person's tap would.
        /// </summary>
        private static void Press(GameObject answer) => answer.GetComponentInChildren<Button>().onClick.Invoke();

        [Fact]
        public void SingleAndGridQuestionsAreAnsweredAndLogged()
        {
            using var run = new ProgramRun();
            CognitiveRun.RunBattery(run, Single("B"), Multi(grid: true));
            var engine = run.Find<QuestionTaskEngine>();
            Button next = ProgramRun.Field<Button>(engine, "continueButton");
            var single = ProgramRun.Field<List<GameObject>>(engine, "singleAnswerObjects");

            // Answer objects are created and shown only after the stage starts, so nothing is
            // touched until both exist and the second is active.
            CognitiveRun.WaitFor(run, () => single.Count == 2 && single[1].activeSelf, 600, "the answers");
            Assert.Equal("Banana", single[1].GetComponentInChildren<Text>().text);
            Press(single[1]);
            next.onClick.Invoke();
            Assert.True(single[1].transform.Find("CorrectImage").gameObject.activeSelf);   // shown for two seconds, then on

            // One list per question row, each holding one object per answer, so grid[1][2] is the
            // "Mood" row's third answer, "Good".
            var grid = ProgramRun.Field<List<List<GameObject>>>(engine, "multiAnswerButtonObjects");
            CognitiveRun.WaitFor(run, () => grid.Count == 2 && grid[1].Count == 3 && grid[1][2].activeInHierarchy, 600, "the grid");
            // Only the "Sleep" row gets an answer here, which leaves the "Mood" row empty for the
            // check that follows.
            Press(grid[0][2]);
            Assert.False(next.gameObject.activeSelf);                                        // not before every row has its answer
            Press(grid[1][0]);
            next.onClick.Invoke();
            // The grid's event is written only after continue, so the test waits until a second
            // event exists.
            CognitiveRun.WaitFor(run, () => Answers(run).Length == 2, 60, "the grid's log");

            JsonArray[] logged = Answers(run);
            Assert.Equal("B", logged[0][0]["AnswerTitle"].AsString);
            Assert.True(logged[0][0]["IsCorrect"].AsBoolean);
            // Each row's choice is logged in question order: grid[0][2] gives "3" for Sleep and
            // grid[1][0] gives "1" for Mood.
            Assert.Equal(new[] { "3", "1" }, logged[1].Select(a => a["AnswerTitle"].AsString));
            Assert.Empty(run.Errors);
        }

        [Fact]
        public void WrongAnswerIsMarkedAndListQuestionsComeOneAtATime()
        {
            using var run = new ProgramRun();
            // The correct title is "A", while the test presses the second answer (B), so the
            // single question is answered wrong.
            CognitiveRun.RunBattery(run, Single("A"), Multi(grid: false));
            var engine = run.Find<QuestionTaskEngine>();
            Button next = ProgramRun.Field<Button>(engine, "continueButton");
            Text question = ProgramRun.Field<Text>(engine, "singleQuestionText");
            var answers = ProgramRun.Field<List<GameObject>>(engine, "singleAnswerObjects");

            CognitiveRun.WaitFor(run, () => answers.Count == 2 && answers[1].activeSelf, 600, "the answers");
            Press(answers[1]);
            next.onClick.Invoke();
            Assert.True(answers[1].transform.Find("IncorrectImage").gameObject.activeSelf);
            CognitiveRun.WaitFor(run, () => question.text == "How did you sleep?", 600, "the first listed question");
            // The listed questions reuse the same answer objects as the single question, so the
            // previous marking has to be undone before the next question is answered.
            Assert.True(answers[1].GetComponentInChildren<Button>().interactable);           // the marked answer is cleared
            Assert.False(answers[1].transform.Find("IncorrectImage").gameObject.activeSelf);
            Press(answers[1]);
            next.onClick.Invoke();
            CognitiveRun.WaitFor(run, () => question.text == "How do you feel?", 60, "the second listed question");
            Assert.False(next.gameObject.activeSelf);
            Press(answers[2]);
            next.onClick.Invoke();
            CognitiveRun.WaitFor(run, () => Answers(run).Length == 2, 60, "the list's log");

            JsonArray[] logged = Answers(run);
            Assert.False(logged[0][0]["IsCorrect"].AsBoolean);
            Assert.Equal(new[] { "Fine", "Good" }, logged[1].Select(a => a["AnswerText"].AsString));
        }
    }
}
