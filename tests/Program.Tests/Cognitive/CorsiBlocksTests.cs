using System.Collections.Generic;
using System.Linq;
using Cognitive.CorsiBlocks;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Cognitive
{
    public class CorsiBlocksTests
    {
        /// <summary>
        /// The blocks are compared with exact equality, so only this pure green counts as lit.
        /// </summary>
        private static readonly Color Highlighted = new Color(0, 1, 0, 1);

        private static CorsiBlocksStageInfo Stage(CorsiMode mode, ICorsiBlocksAlgorithm algorithm, int min, int max)
        {
            return new CorsiBlocksStageInfo
            {
                StageLabel = "Corsi", CorsiMode = mode, CorsiStimulusType = CorsiStimulusType.Blocks, CorsiTask = CorsiTask.SimpleCorsi,
                Algorithm = algorithm, MinSequenceLength = min, MaxSequenceLength = max, ShowScore = true,
            };
        }

        /// <summary>Drives the task as a person: waits for the play button, watches the blocks light up, taps them back.</summary>
        private sealed class Player
        {
            private readonly ProgramRun run;
            private readonly NeoCorsiBlocksEngine engine;
            private readonly Button[] blocks;

            public Player(ProgramRun run)
            {
                this.run = run;
                engine = run.Find<NeoCorsiBlocksEngine>();
                blocks = ProgramRun.Field<Button[]>(engine, "corsiButtons");
            }

            /// <summary>
            /// Before the state machine exists, the field is null and State is empty, so waits on
            /// "End" keep going.
            /// </summary>
            public string State => ProgramRun.Field<object>(engine, "corsiStateMachine") is object machine
                ? ((dynamic)machine).CurrentState.Name : "";

            public void Play()
            {
                Button play = ProgramRun.Field<Button>(engine, "playButton");
                Assert.True(run.Until(() => play.gameObject.activeInHierarchy && play.interactable, 1200));
                play.onClick.Invoke();
            }

            // Watches one sequence; then taps it back: 'T' as shown, 'F' with its first two swapped, 'N' not at all (the time runs out).
            public List<int> Trial(char answerKind, bool reverse = false)
            {
                var shown = new List<int>();
                var lit = new bool[blocks.Length];
                Assert.True(run.Until(() =>
                {
                    for (int i = 0; i < blocks.Length; i++)
                    {
                        // A block is counted once per lighting. It is counted again only after it
                        // has gone dark in between.
                        bool now = blocks[i].image.color == Highlighted;
                        if (now && !lit[i])
                        {
                            shown.Add(i);
                        }
                        lit[i] = now;
                    }
                    // The wait ends when some block has lit and the first block takes presses
                    // again. The count check keeps a press-ready state before the showing from
                    // ending the wait.
                    return shown.Count > 0 && blocks[0].interactable;
                }, 3000));
                var answer = new List<int>(shown);
                if (reverse)
                {
                    answer.Reverse();
                }
                if (answerKind == 'F')
                {
                    (answer[0], answer[1]) = (answer[1], answer[0]);
                }
                if (answerKind == 'N')
                {
                    // For 'N', nothing is tapped or submitted. The trial ends when the blocks stop
                    // taking presses.
                    Assert.True(run.Until(() => !blocks[0].interactable, 1200));
                    return shown;
                }
                foreach (int i in answer)
                {
                    blocks[i].onClick.Invoke();
                }
                ProgramRun.Click(engine, "submitButton");
                run.Frames(2);
                return shown;
            }
        }

        [Fact]
        public void BasicTaskRunsFromBatteryAndLogsSpan()
        {
            using var run = new ProgramRun();
            CognitiveRun.RunStage(run, Stage(CorsiMode.Basic, new CorsiBlocksStandardAlgorithm { SequenceLengthThreshold = 2 }, 2, 3));
            var player = new Player(run);

            player.Play();                       // practice: two sequences of three
            Assert.Equal(3, player.Trial('T').Count);
            player.Trial('T');
            player.Play();                       // assessment
            Assert.Equal(2, player.Trial('T').Count);
            player.Trial('N');
            Assert.Equal(3, player.Trial('T').Count);
            player.Trial('T');
            Assert.True(run.Until(() => player.State == "End", 600));

            string summary = Assert.Single(CognitiveRun.Events(run, "CorsiBlocks"));
            string[] f = summary.Split('|');
            // Field 6 holds the longest passed length, 3 here, and field 7 holds -1. The backwards
            // test finds these two the other way round.
            Assert.Equal(new[] { "Blocks", "SimpleCorsi", "3", "-1", "3", "1", "1" }, f.Skip(4).Take(7).ToArray());
            // Only the four assessment trials count: 3 right of 4 gives 75.0%.
            Assert.Contains("Accuracy: 75.0%", ProgramRun.Field<Text>(run.Find<NeoCorsiBlocksEngine>(), "statsTextField").text); // the unanswered one is a miss
            // There is one record per assessment trial; the two practice trials add none.
            Assert.Equal(4, CognitiveRun.LogLines(run, "CorsiBlock").Length);
            Assert.Empty(run.Errors);
        }
    
        // Span rules. Standard: a length is passed with one of its two sequences right; below the threshold it is passed anyway;
        // at or above it two misses end the stage; the stage ends past the maximum. Lives: each right answer lengthens the sequence,
        // two misses in a row cost a life and shorten it by two (not below the minimum); no lives left ends the stage.
        [Theory]
        [InlineData(false, 2, 9, "TFFF", "2233", 2)]
        [InlineData(false, 5, 4, "FFFFTT", "223344", 4)]
        [InlineData(false, 2, 3, "FTTF", "2233", 3)]
        [InlineData(true, 2, 9, "TTFFFF", "234422", 3)]
        public void SpanFollowsAlgorithm(bool lives, int parameter, int max, string answers, string expectedLengths, int expectedLongest)
        {
            // Last row, with lives and MaxLives 2: T at 2 and T at 3 lengthen the sequence to 4.
            // F, F at 4 costs a life and drops to 2, and F, F at 2 costs the last life. The
            // longest passed is 3.
            using var run = new ProgramRun();
            ICorsiBlocksAlgorithm algorithm = lives
                ? new CorsiBlocksLivesAlgorithm { MaxLives = parameter }
                : new CorsiBlocksStandardAlgorithm { SequenceLengthThreshold = parameter };
            CognitiveRun.RunStage(run, Stage(CorsiMode.Basic, algorithm, 2, max));
            var player = new Player(run);
            player.Play();
            player.Trial('T');
            player.Trial('T');
            player.Play();

            // The lengths are joined as single digits, so every expected length must stay below
            // 10.
            string lengths = string.Concat(answers.Select(a => player.Trial(a).Count));

            Assert.Equal(expectedLengths, lengths);
            Assert.True(run.Until(() => player.State == "End", 600));
            // Field 6 is the longest length passed.
            Assert.Equal(expectedLongest.ToString(), Assert.Single(CognitiveRun.Events(run, "CorsiBlocks")).Split('|')[6]);
        }

        [Fact]
        public void ReversePracticeWantsSequenceBackwardAndIsRepeatedOnceAfterErrors()
        {
            using var run = new ProgramRun();
            CognitiveRun.RunStage(run, Stage(CorsiMode.BasicBackwards, new CorsiBlocksStandardAlgorithm { SequenceLengthThreshold = 2 }, 2, 9));
            var player = new Player(run);

            player.Play();
            player.Trial('T');                   // as shown: wrong in reverse
            player.Trial('T', reverse: true);
            player.Play();                       // the practice again, once
            player.Trial('T');
            player.Trial('T');
            player.Play();                       // errors again, yet on to the assessment (sequences of two)
            Assert.Equal(2, player.Trial('T', reverse: true).Count);
            player.Trial('T', reverse: true);
            // Unreversed, this trial is a miss. With the swapped one below, that makes two misses
            // at length 3, which is at or above the threshold of 2 and ends the stage.
            player.Trial('T');
            player.Trial('F', reverse: true);
            Assert.True(run.Until(() => player.State == "End", 600));

            string[] f = Assert.Single(CognitiveRun.Events(run, "CorsiBlocks")).Split('|');
            // In backwards mode field 6 is -1 and field 7 holds the span 2.
            Assert.Equal(new[] { "-1", "2", "2", "2" }, f.Skip(6).Take(4).ToArray());
        }
    }
}
