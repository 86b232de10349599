using System;
using System.IO;
using System.Linq;
using RALNOFEN.Parameters;
using Stimuli;
using Stimuli.Pipes;
using Stimuli.SpatialRelease;
using Stimuli.Transforms;
using UnityEngine.UI;
using Xunit;
using static Program.Tests.ProgramRun;

namespace Program.Tests.SpaceRace
{
    /// <summary>What the space race tests share: the CRM corpus, the race as a battery runs it, a player's presses, the log.</summary>
    internal static class SpaceRaceRun
    {
        // The English CRM corpus as its download leaves it (a folder per talker): every sentence of talker 0 with the callsign
        // Charlie, one of each other talker, a short tone each.
        public static void WriteCrmModule()
        {
            string corpus = RALNOFEN.IO.DataManagement.PathForDataSubDirectory("Modules", "CRMCorpus");
            // Every combination is visited, but only some are written (see the condition below).
            for (var talker = Talker._0; talker < Talker.MAX; talker++)
            for (var color = SelectionColor.Blue; color < SelectionColor.MAX; color++)
            for (var number = SelectionNumber._1; number < SelectionNumber.MAX; number++)
            {
                // && binds tighter than ||: every sentence of talker 0, and for each other talker
                // only Blue 1.
                if (talker == Talker._0 || color == SelectionColor.Blue && number == SelectionNumber._1)
                {
                    string folder = Path.Combine(corpus, talker.ToAssetName(TalkerLanguage.English));
                    Directory.CreateDirectory(folder);
                    // The file name is callsign, color and number joined with no separator, then
                    // ".wav".
                    File.WriteAllBytes(Path.Combine(folder, Callsign.Charlie.ToFilename() + color.ToFilename() + number.ToFilename() + ".wav"), Wav());
                }
            }
        }

        // The editor's test button on a space race assessment: talker 0 says "Charlie" and a color and number, no maskers.
        // Returns the race once it has begun.
        public static SpaceRaceEngine Begin(ProgramRun run, SpaceRacePipes task)
        {
            WriteCrmModule();
            var assessment = new AssessmentInfo { Name = "Race", TaskConfiguration = task };
            assessment.BuildPartialPropertyGroup();
            assessment.StimulusCollection.Stimuli.Add(new SpatialReleasePipesStimulus
            {
                TargetProperties = new TargetCRMPipesTrack { TalkerSelection = new FixedTalker(), CallsignSelection = new FixedCallsign() },
                MaskingTrackA = new DisabledMaskingTrack(),
                MaskingTrackB = new DisabledMaskingTrack(),
            });
            assessment.StimulusCollection.TransformCollection.Transforms.Add(new LevelRegulatorTransform());
            assessment.BuildPartialPropertyGroup();
            BatteryManager.RunTestAssessment(assessment, run.Menu);
            SpaceRaceEngine engine = null;
            // Finding the engine is not enough. Its assessment must be set too, or the race has
            // not begun. The run's errors go into the failure message.
            Assert.True(run.Until(() => (engine = run.Find<SpaceRaceEngine>()) != null && Field<object>(engine, "assessment") != null, 3000),
                "the race did not begin\n" + string.Join("\n", run.Errors));
            return engine;
        }

        public static string State(SpaceRaceEngine engine) => Field<object>(engine, "listenState").ToString();

        public static Button Pipe(SpaceRaceEngine engine, int cell) => Field<Button[]>(engine, "pipeButtons")[cell];

        // Listens to the next sentence and presses the pipe it named (or another one), once that pipe is shown; then watches
        // the racers move for a second
        public static void Answer(ProgramRun run, SpaceRaceEngine engine, bool right)
        {
            Assert.True(run.Until(() => State(engine) == "ReadyToPlay" && CanPress(Field<Button>(engine, "listenButton")), 3000), "listening was not offered");
            Press(Field<Button>(engine, "listenButton"));
            Assert.True(run.Until(() => State(engine) == "FinishedPlaying", 3000), "nothing was played");
            // The answer is the cell holding the named pipe, or the first wrong one.
            int cell = Field<int>(engine, right ? "correctButton" : "incorrectButton0");
            Assert.True(run.Until(() => CanPress(Pipe(engine, cell)), 300), "the pipe was not shown");
            Press(Pipe(engine, cell));
            run.Frames(70);
        }

        // Answers the sentences (rightly unless told otherwise) until the boost is offered, boosts once, and waits until the
        // board is to be solved
        public static void RaceToBoost(ProgramRun run, SpaceRaceEngine engine, Func<bool> right = null)
        {
            Button boost = Field<Button>(engine, "solveButton");
            // Ends only once the boost can be pressed at ReadyToPlay. Each pass answers one
            // sentence, and a stalled race fails the Until assertion instead of looping forever.
            while (true)
            {
                Assert.True(run.Until(() => State(engine) == "ReadyToPlay", 3000), "the next sentence did not come");
                if (CanPress(boost))
                {
                    break;
                }
                // With no choice given, every answer is right.
                Answer(run, engine, right?.Invoke() ?? true);
            }
            Press(boost);
            Assert.True(run.Until(() => State(engine) == "Solving", 3000), "solving was not offered");
        }

        // Turns a pipe of the path that is not in place yet, or when all are, taps a pipe off the path (the board is checked
        // at each press); waits a frame when no such pipe is shown
        public static void Solve(ProgramRun run, SpaceRaceEngine engine)
        {
            var grid = Field<SpaceRacePipeGrid>(engine, "pipeGrid");
            // inPlace is true when every path cell is Correct; cells off the path are ignored.
            bool inPlace = Enumerable.Range(0, grid.CellCorrect.Length).All(i => !grid.CellCorrect[i] || grid.CellState[i] == SpaceRacePipeState.Correct);
            // -1 marks "no such pipe", because 0 is a real cell.
            int cell = Enumerable.Range(0, grid.CellCorrect.Length)
                .FirstOrDefault(i => (inPlace ? !grid.CellCorrect[i] : grid.CellCorrect[i] && grid.CellState[i] != SpaceRacePipeState.Correct) && CanPress(Pipe(engine, i)), -1);
            if (cell >= 0)
            {
                Press(Pipe(engine, cell));
            }
            // A frame passes even after a press, so repeated calls let the board react.
            run.Frames(1);
        }

        // The race's log records (after its JSON header), split by the delimiter
        public static string[][] Log(ProgramRun run)
        {
            // Single: exactly one log may carry "_Race_", the assessment named "Race" in Begin.
            string file = Directory.GetFiles(run.DataFolder, "*.log", SearchOption.AllDirectories).Single(f => Path.GetFileName(f).Contains("_Race_"));
            return File.ReadAllLines(file).Skip(1).Select(l => l.Split('|')).ToArray();
        }

        // 16-bit PCM mono at 44100 Hz, a 10 ms tone
        private static byte[] Wav()
        {
            // 441 samples at 44100 Hz is 10 ms.
            const int count = 441;
            var bytes = new MemoryStream();
            using (var writer = new BinaryWriter(bytes))
            {
                writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size is 36 plus the data bytes: 36 + 2 × 441 = 918.
                writer.Write(36 + 2 * count);
                writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
                // A 16-byte fmt chunk: PCM (1), mono (1), 44100 Hz, 88200 bytes/s, block align 2,
                // 16 bits.
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(44100);
                writer.Write(2 * 44100);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
                // Data size is 2 bytes × 441 samples = 882.
                writer.Write(2 * count);
                for (int i = 0; i < count; i++)
                {
                    // A 500 Hz sine at amplitude 8000, well inside the 16-bit range.
                    writer.Write((short)(8000 * Math.Sin(2 * Math.PI * 500 * i / 44100)));
                }
            }
            return bytes.ToArray();
        }
    }
}
