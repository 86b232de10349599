using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms.FixedPresentation;
using Stimuli;
using Stimuli.Pipes;
using Stimuli.SpatialRelease;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Program.Tests.ProgramRun;
using static Program.Tests.SpaceRace.SpaceRaceRun;

namespace Program.Tests.SpaceRace
{
    public class SpaceRaceTests
    {
        [Fact]
        public void RaceRunsEachBoardFromHintsThroughBoostToItsSolvedPathAndLogsIt()
        {
            using var run = new ProgramRun();
            // Two races of two trials each.
            var engine = Begin(run, new SpaceRacePipes { Algorithm = new FixedPresentationAlgorithm { Trials = 2 }, numOfRaces = 2 });

            // Two races: the listener answers the sentences (the second one wrongly), boosts once when it is offered, turns
            // the pipes of the path into place, and goes on when a race is over
            int answers = 0, boosted = 0;
            var hintsNeeded = new List<int>();
            Button boost = Field<Button>(engine, "solveButton");
            // The frame cap turns a stuck race into a failure instead of a hang.
            for (int frame = 0; frame < 20000 && !BatteryEnded(); frame++)
            {
                // Records requiredHintsRemaining on the first frame each new race number is seen,
                // one entry per race.
                int race = Field<int>(engine, "roundCnt");
                if (hintsNeeded.Count < race)
                {
                    hintsNeeded.Add(Field<int>(engine, "requiredHintsRemaining"));
                }
                if (State(engine) == "ReadyToPlay" && CanPress(Field<Button>(engine, "listenButton")))
                {
                    // answers++ != 1 makes only the second answer wrong, which gives the "1", "0",
                    // "1" checked below.
                    Answer(run, engine, answers++ != 1);
                }
                else if (State(engine) == "ReadyToPlay" && CanPress(boost) && boosted < race || State(engine).StartsWith("Showing") && CanPress(boost))
                {
                    Press(boost);
                    boosted = race;
                }
                else if (State(engine) == "Solving")
                {
                    Solve(run, engine);
                }
                else
                {
                    run.Frames(1);
                }
            }
            Assert.True(BatteryEnded(), "the battery did not end\n" + string.Join("\n", run.Errors));
            Assert.Empty(run.Errors);

            string[][] log = Log(run);
            string[][] trials = log.Where(r => r[0] == "PipesTrial").ToArray();
            // Each answer makes one PipesTrial record.
            Assert.Equal(answers, trials.Length);
            Assert.Equal(new[] { "1", "0", "1" }, trials.Take(3).Select(t => t[9]));
            Assert.Contains(log, r => r[0] == "PipesAlgorithmComplete");
            // Each race on its board of the scene (short path, then medium), each won; the last board logged again at the end
            string[] boards = EngineHost.SceneTexts["SpaceRaceEngine.boardLevelsCellCorrect"];
            // Two new grids, one per race, and the last grid logged again at the end: three
            // PipesNewGrid records.
            Assert.Equal(new[] { boards[0], boards[1], boards[1] }, log.Where(r => r[0] == "PipesNewGrid").Select(r => r[3]));
            // "1" in field 2 marks a race won.
            Assert.Equal(new[] { "1", "1" }, log.Where(r => r[0] == "PipesGridComplete").Select(r => r[2]));
            // The hints each race needs follow from its own board: a path of 8 pipes, 7 turned away; then of 10, all turned away
            Assert.Equal(new[] { 14, 18 }, hintsNeeded);
            // Field 2 of the trial records carries the race number, 1 then 2.
            Assert.Equal(new[] { "1", "2" }, trials.Select(t => t[2]).Distinct());
        }

        [Fact]
        public void TutorialShowsItsDialogueThenPractisesTheTwoSentencesAndEndsItsStage()
        {
            using var run = new ProgramRun();
            WriteCrmModule();
            var stage = new SpaceRaceTutorialStageInfo
            {
                DialogueTexts = new List<CommonPropertyGroup>
                {
                    new SpaceRaceDialogueStageElement { DialogueTitle = "Welcome", DialogueText = "Welcome, pilot." },
                    new SpaceRaceDialogueStageElement { DialogueTitle = "Board", DialogueText = "Press the pipe the talker names." },
                },
            };
            BatteryManager.RunBattery(new BatteryInfo("Tutorial", stage), run.Menu);
            SpaceRaceEngineTutorial tutorial = null;
            Assert.True(run.Until(() => (tutorial = run.Find<SpaceRaceEngineTutorial>()) != null, 3000), "the tutorial did not open");
            run.Frames(2);
            var dialogue = Field<DialogueManager>(tutorial, "dialogueManager");
            Button next = Field<Button>(dialogue, "continueButton");
            Button listen = Field<Button>(tutorial, "listenButton");
            Button first = Field<Button>(tutorial, "correctAnswerButton1");
            Button second = Field<Button>(tutorial, "correctAnswerButton2");
            Button wrong = Field<Button>(tutorial, "incorrectAnswerButton");
            var player = Field<RALNOFENClipPlayer>(tutorial, "clipPlayerTutorial");

            // The dialogue, a line at a time; the practice board only once it is read
            Assert.Equal("Welcome, pilot.", Field<Text>(dialogue, "dialogueText").text);
            // Listening is not offered while the dialogue is up.
            Assert.False(CanPress(listen));
            Press(next);
            Assert.Equal("Press the pipe the talker names.", Field<Text>(dialogue, "dialogueText").text);
            Press(next);
            Assert.False(Field<GameObject>(dialogue, "dialoguePanel").activeSelf);

            // A wrong answer to the first sentence has it played again; then the first and the second answer
            Press(listen);
            Assert.True(player.IsPlaying);
            Assert.True(CanPress(first) && CanPress(wrong) && !CanPress(second));
            run.Frames(30);
            // After a wrong answer the first sentence comes again, and the second answer stays
            // unavailable.
            Press(wrong);
            Press(listen);
            Assert.True(CanPress(first) && !CanPress(second));
            Press(first);
            // One correct sentence is not enough to end the stage.
            Assert.False(BatteryEnded());
            Press(listen);
            Assert.True(CanPress(second) && !CanPress(first));
            Press(second);

            Assert.True(run.Until(BatteryEnded, 600), "the tutorial stage did not end");
            Assert.Empty(run.Errors);
        }

        // With distractions kept in step, each answer brings a distraction on the named pipe, shown by its color and number;
        // the next sentence comes once it is over. Only its own tool repairs it: a wrong tool or none in ten seconds leaves it on
        // the board, and the streak of right answers is lost when the next sentence ends.
        [Theory]
        [InlineData("own tool")]
        [InlineData("other tool")]
        [InlineData("no tool")]
        public void ADistractionIsRepairedOnlyByItsToolAndAMissCostsTheStreak(string repair)
        {
            using var run = new ProgramRun();
            var engine = Begin(run, new SpaceRacePipes
            {
                Algorithm = new FixedPresentationAlgorithm { Trials = 4 }, numOfRaces = 1, enableSpaceRaceDistractors = true, enableDistractionSync = true,
            });
            var distractions = Field<DistractionTaskEngine>(engine, "distractionTaskEngine");
            // distractionObjects is static, so the count is taken before the race and compared
            // after.
            int left = DistractionTaskEngine.distractionObjects.Count;

            Answer(run, engine, true);
            var target = Field<SpatialReleasePipesRenderer>(engine, "spatialReleaseStim");
            Assert.Equal("DistractionPlaying", State(engine));
            // The color's first letter and the number plus one. For example, a Blue target whose
            // number casts to 0 shows "B1".
            Assert.Equal(target.GetTargetColor().ToString()[0] + ((int)target.GetTargetNumber() + 1).ToString(),
                Field<Text>(distractions, "distractionTimerText").text);
            run.Frames(30);
            Assert.Equal("DistractionPlaying", State(engine));
            Assert.Equal(1, Field<int>(engine, "streakCnt"));

            if (repair == "no tool")
            {
                run.Frames(650);
            }
            else
            {
                // Drag a tool from the panel and drop it on the pipe
                Tool tool = Field<Tool[]>(distractions, "toolsArray").Single(t => (t.GetToolType() == distractions.currentRandToolType) == (repair == "own tool"));
                // The drag handlers are called in the order the EventSystem would use: begin,
                // drag, drop on the pipe, end.
                var drag = new PointerEventData(EventSystem.current) { pointerDrag = tool.gameObject, delta = new Vector2(40f, 0f) };
                ((IBeginDragHandler)tool).OnBeginDrag(drag);
                ((IDragHandler)tool).OnDrag(drag);
                ((IDropHandler)Object.FindObjectOfType<RepairPipe>()).OnDrop(drag);
                ((IEndDragHandler)tool).OnEndDrag(drag);
            }
            Assert.True(run.Until(() => State(engine) == "ReadyToPlay", 600), "the next sentence did not come");
            bool repaired = repair == "own tool";
            Assert.Equal(repaired, distractions.isDistractionCorrect);
            // An unrepaired distraction stays, adding one to the count.
            Assert.Equal(repaired ? left : left + 1, DistractionTaskEngine.distractionObjects.Count);
            if (!repaired)
            {
                GameObject broken = DistractionTaskEngine.distractionObjects.Peek();
                Assert.True(broken != null && broken.activeInHierarchy);
                Assert.Equal(distractions.currentRandToolType == Tool.ToolType.Wrench ? Distraction.DistractionType.DistractionWrench : Distraction.DistractionType.DistractionSpray,
                    broken.GetComponent<Distraction>().GetDistractionType());
            }

            Press(Field<Button>(engine, "listenButton"));
            Assert.True(run.Until(() => State(engine) == "FinishedPlaying", 600), "nothing was played");
            // The streak of 1 survives only a repair; a miss resets it once the next sentence
            // ends.
            Assert.Equal(repaired ? 1 : 0, Field<int>(engine, "streakCnt"));
            Assert.Empty(run.Errors);
        }

        // Without them kept in step, distractions come by themselves a few seconds apart, and a sentence left unanswered
        // gives way to the next one ten seconds after it ended, with nothing logged
        [Fact]
        public void UnsyncedDistractionsComeByThemselvesAndAnUnansweredSentenceGivesWayAfterTenSeconds()
        {
            using var run = new ProgramRun();
            var engine = Begin(run, new SpaceRacePipes
            {
                Algorithm = new FixedPresentationAlgorithm { Trials = 4 }, numOfRaces = 1, enableSpaceRaceDistractors = true,
            });
            var distractions = Field<DistractionTaskEngine>(engine, "distractionTaskEngine");
            // Measured from before the first sentence, so the distraction's delay is counted from
            // the start of the race.
            float begun = Time.time;
            Assert.True(run.Until(() => State(engine) == "ReadyToPlay", 600));
            Press(Field<Button>(engine, "listenButton"));
            Assert.True(run.Until(() => State(engine) == "FinishedPlaying", 600), "nothing was played");
            float ended = Time.time;

            Assert.True(run.Until(() => Field<object>(distractions, "distractionState").ToString() == "DistractionPlaying", 600), "no distraction came");
            // The first distraction comes 5 to 7.2 seconds in.
            Assert.InRange(Time.time - begun, 5f, 7.2f);
            Assert.True(run.Until(() => State(engine) != "FinishedPlaying", 900), "the sentence stayed");
            // The sentence gives way 10 seconds after it ended, within 0.2 s either way.
            Assert.InRange(Time.time - ended, 9.8f, 10.2f);
            Assert.True(run.Until(() => State(engine) == "ReadyToPlay", 600), "the next sentence did not come");
            // An unanswered sentence logs no trial.
            Assert.DoesNotContain(Log(run), r => r[0] == "PipesTrial");
            Assert.Empty(run.Errors);
        }

        // Once boosted, the race is lost when the presses to solve the board run out, or when the other racers reach the
        // finish line first (then the boost button goes on); either ends the race and, with one race, the task.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ABoostedRaceIsLostWhenThePressesRunOutOrTheOthersFinishFirst(bool wait)
        {
            using var run = new ProgramRun();
            var engine = Begin(run, new SpaceRacePipes { Algorithm = new FixedPresentationAlgorithm { Trials = 2 }, numOfRaces = 1 });
            RaceToBoost(run, engine);

            if (wait)
            {
                Assert.True(run.Until(() => State(engine) == "ShowingFailedState", 2000), "the others did not finish");
                // After a loss the boost button becomes the way to go on.
                Assert.True(run.Until(() => CanPress(Field<Button>(engine, "solveButton")), 60), "going on was not offered");
                Assert.False(BatteryEnded());
                Press(Field<Button>(engine, "solveButton"));
            }
            else
            {
                // Turn the pipe of the path at the third value out of place, then only the first pipe off the path (on the
                // short board no path is then complete), each time it is shown, until the presses run out
                var grid = Field<SpaceRacePipeGrid>(engine, "pipeGrid");
                // Cell 9 is pressed only while it matches the correct grid, so the board starts
                // with that path pipe out of place.
                if (grid.CurrentGrid[9] == grid.CorrectGrid[9])
                {
                    Press(Pipe(engine, 9));
                }
                // The frame cap keeps the test from hanging if the presses never run out.
                for (int frame = 0; frame < 1200 && State(engine) == "Solving"; frame++)
                {
                    if (CanPress(Pipe(engine, 0)))
                    {
                        Press(Pipe(engine, 0));
                    }
                    run.Frames(1);
                }
            }

            Assert.True(run.Until(BatteryEnded, 600), "the task did not end");
            // Waiting for the others logs no PipesGridComplete; running out of presses logs one
            // with "0".
            Assert.Equal(wait ? new string[0] : new[] { "0" }, Log(run).Where(r => r[0] == "PipesGridComplete").Select(r => r[2]));
            Assert.Empty(run.Errors);
        }

        // The path runs from the left edge through each pipe's two openings (turning up and down) off the right edge: the
        // scene's boards are complete with each path pipe in place, and not as first shown or with one path pipe turned.
        [Theory]
        [InlineData(0)]
        [InlineData(2)]
        [InlineData(5)]
        public void APathIsCompleteOnlyWithEachOfItsPipesInPlace(int board)
        {
            // Nothing is started; only the scene's texts are needed to build a grid.
            using var run = new ProgramRun(start: false);
            string Level(string array) => EngineHost.SceneTexts["SpaceRaceEngine." + array][board];
            // 8 × 4 = 32 cells, the range used below.
            var grid = new SpaceRacePipeGrid(8, 4, Level("boardLevelsCellCorrect"), Level("boardLevelsCorrect"), Level("boardLevelsCurrent"));
            int[] path = Enumerable.Range(0, 32).Where(i => grid.CellCorrect[i]).ToArray();

            Assert.False(grid.IsGridComplete(out _));
            foreach (int cell in path)
            {
                // Each path cell is set to its correct pipe at the Correct rotation.
                grid.CurrentGrid[cell] = SpaceRacePipeGrid.RotatePipe(grid.CorrectGrid[cell], SpaceRacePipeState.Correct);
            }
            Assert.True(grid.IsGridComplete(out List<int> found));
            // The found path must be exactly the path cells, in any order.
            Assert.Equal(path.OrderBy(i => i), found.OrderBy(i => i));
            Assert.Equal(path.Length, grid.CorrectPathLength);

            // Turning just one path pipe, the middle one, by 90° is enough to break the path.
            int turned = path[path.Length / 2];
            grid.CurrentGrid[turned] = SpaceRacePipeGrid.RotatePipe(grid.CorrectGrid[turned], SpaceRacePipeState.Rotated90);
            Assert.False(grid.IsGridComplete(out _));
        }
    }
}
