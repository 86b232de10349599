/*
 * Runs the word-list tasks end to end: show a list, record a spoken recall from the microphone, a
 * yes/no recognition, and a multiple-choice stage. Each stage's logged column is then checked. The
 * multiple-choice words come from a local test server started after the program's offline check.
 * The engine and its continue button are found inside the wait, because the engine exists only
 * once the battery reaches it. Further tests check the static pickers: each word order must be a
 * permutation of the same words, and the recognition orders must keep the groups or word orders
 * that are not shuffled.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ACT.WordList;
using LightJson;
using LightJson.Serialization;
using Serialization;
using Stimuli;
using UnityEngine.UI;
using Xunit;
using static ACT.WordList.WordListRecognitionStageInfo;

namespace Program.Tests.Cognitive
{
    public class WordListTests
    {
        /// <summary>
        /// Asserts that the stage logged exactly one event, then parses one pipe-separated column
        /// of it as JSON.
        /// </summary>
        private static JsonValue Column(ProgramRun run, string stageEvent, int index)
            => JsonReader.Parse(Assert.Single(CognitiveRun.Events(run, stageEvent)).Split('|')[index]);

        [Fact]
        public void WordsShownRecalledOnMicrophoneRecognizedAndChosen()
        {
            using var run = new ProgramRun();
            CognitiveRun.RunBattery(run, new BatteryStageInfo[]
            {
                new WordListShowWordsStageInfo { StageLabel = "Show", WordOrder = WordOrderType.Trial2.ToSerializationString(), WordShowTime = 1, AutoProgress = true },
                new WordListRecallStageInfo { StageLabel = "Recall", TitleText = "Recall", InstructionsText = "Say the words", RecallTimeLimit = 90 },
                new WordListRecognitionStageInfo
                {
                    StageLabel = "Recognize", WordOrder = RecognitionWordOrderType.Custom.ToSerializationString(),
                    Words = new List<RecognitionWordElement>
                    {
                        new RecognitionCorrectWordElement { Word = "Ticket" },
                        new RecognitionIncorrectWordElement { Word = "Church" },
                        new RecognitionCorrectWordElement { Word = "Pole" },
                    },
                },
                new WordListMultipleChoiceStageInfo { StageLabel = "Choose", TitleText = "Choose One", WordsJsonURL = "https://stimuli.example/PART/Images/ShipleyWords.json" },
            });
            // The server (for the multiple choice words) comes up once the start has found it offline: no log uploads.
            CognitiveRun.WaitFor(run, () => !ProgramRun.Field<RALNOFEN.UI.Panels.StatusPanel>(run.Menu, "statusPanel").gameObject.activeSelf, 600, "the start's offline check");
            // Disposed at the end of the test by the using declaration, after every stage has
            // fetched what it needs.
            using var server = new Web.TestServer();
            WordListTaskEngine engine = null;

            // The words go by on their own, then the recording starts: a second of the microphone, then done.
            Button next = null;
            // The condition assigns engine and next as it goes; `engine ?? run.Find` stops
            // searching once the engine is found. The wait ends when continue shows and the
            // show-words stage has logged its event.
            CognitiveRun.WaitFor(run, () => (engine = engine ?? run.Find<WordListTaskEngine>()) != null
                && (next = ProgramRun.Field<Button>(engine, "continueButton")).gameObject.activeSelf
                && CognitiveRun.Events(run, "WordListShowWords").Length == 1, 3000, "the recall's continue button");
            run.Frames(60);
            next.onClick.Invoke();

            // Recognition: each answer waits for the buttons to come back.
            Button yes = ProgramRun.Field<Button>(engine, "yesButton"), no = ProgramRun.Field<Button>(engine, "noButton");
            // Ticket is a correct word and gets yes (right), Church gets no (right), and Pole gets
            // no (wrong), giving 3 answers, 2 correct and 1 incorrect, as checked at the end.
            foreach (Button answer in new[] { yes, no, no })
            {
                CognitiveRun.WaitFor(run, () => answer.gameObject.activeSelf && answer.interactable, 3000, "the yes/no buttons");
                answer.onClick.Invoke();
            }
            CognitiveRun.WaitFor(run, () => CognitiveRun.Events(run, "WordListRecognition").Length == 1, 600, "the recognition's end");

            // Multiple choice: the first of the four answers to each of the four prompts (right for the first two only).
            Button[] choices = ProgramRun.Field<Button[]>(engine, "answerButtons");
            for (int prompt = 0; prompt < 4; prompt++)
            {
                // Before each prompt, the test waits until the fourth answer is shown and the
                // first is clickable again.
                CognitiveRun.WaitFor(run, () => choices[3].gameObject.activeSelf && choices[0].interactable, 3000, "the answers");
                choices[0].onClick.Invoke();
                next.onClick.Invoke();
            }
            CognitiveRun.WaitFor(run, () => CognitiveRun.Events(run, "WordListMultipleChoiceRecall").Length == 1, 600, "the choices' end");

            // Trial2's fixed order, read from column 5 of the show-words event.
            Assert.Equal(new[] { "Ticket", "Cabin", "Butter", "Shore", "Engine", "Arm", "Queen", "Letter", "Pole", "Grass" },
                Column(run, "WordListShowWords", 5).AsJsonArray.Select(w => w["Word"].AsString).ToArray());
            JsonValue recording = Column(run, "WordListRecall", 5);
            // The logged file name is used as a search pattern, and exactly one file must match
            // it.
            string ogg = Assert.Single(Directory.GetFiles(run.DataFolder, recording["RecordingFilename"].AsString, SearchOption.AllDirectories));
            Assert.True(new FileInfo(ogg).Length > 1000);
            byte[] oggBytes = File.ReadAllBytes(ogg);
            Assert.Equal("OggS", System.Text.Encoding.ASCII.GetString(oggBytes, 0, 4));
            // Latin1 maps each byte to one character, so the string index of the last "OggS" is
            // its byte offset. The byte 5 after it is the Ogg page's header-type flag, and its
            // 0x04 bit marks the end of the stream.
            Assert.Equal(4, oggBytes[System.Text.Encoding.Latin1.GetString(oggBytes).LastIndexOf("OggS", System.StringComparison.Ordinal) + 5] & 4); // the last page ends the stream
            JsonObject results = Column(run, "WordListRecognition", 7).AsJsonObject;
            Assert.Equal(3, results["NumAnswers"].AsInteger);
            Assert.Equal(2, results["NumCorrectAnswers"].AsInteger);
            Assert.Equal(1, results["NumIncorrectYesAnswers"].AsInteger + results["NumIncorrectNoAnswers"].AsInteger);
            // Column 4 holds the number of right answers: 2, from the first two prompts.
            Assert.Equal(2, Column(run, "WordListMultipleChoiceRecall", 4).AsInteger);
        }
    
        // A multiple choice list that can't be had: the error is logged and the stage ends with no answers.
        [Fact]
        public void MultipleChoiceStageWhoseWordsFailToDownloadEnds()
        {
            using var run = new ProgramRun();
            // An empty URL makes the download fail.
            CognitiveRun.RunStage(run, new WordListMultipleChoiceStageInfo { StageLabel = "Choose", TitleText = "Choose One", WordsJsonURL = "" });

            CognitiveRun.WaitFor(run, () => CognitiveRun.Events(run, "WordListMultipleChoiceRecall").Length == 1, 600, "the choices' end");
            // Column 5 of the stage's event counts the answers, and none were given.
            Assert.Equal(0, Column(run, "WordListMultipleChoiceRecall", 5).AsInteger);
            Assert.Contains(run.Errors, e => e.Contains("Failed to download multiple choice word list"));
        }

        /// <summary>
        /// The twenty recognition words in their standard groups of five, used below to check which
        /// groups and orders each option keeps.
        /// </summary>
        private static readonly string[][] RecognitionGroups =
        {
            new[] { "Church", "Coffee", "Butter", "Dollar", "Arm" },
            new[] { "Shore", "Five", "Letter", "Hotel", "Mountain" },
            new[] { "Queen", "Cabin", "Slipper", "Pole", "Village" },
            new[] { "String", "Ticket", "Troops", "Grass", "Engine" },
        };

        // The three fixed trials have their own orders; Random is some order of the same ten words.
        [Theory]
        [InlineData(WordOrderType.Trial3, "Queen Grass Arm Cabin Pole Shore Butter Engine Ticket Letter")]
        [InlineData(WordOrderType.Random, null)]
        public void WordOrderIsFixedPerTrial(WordOrderType order, string expected)
        {
            // WordListPicker needs no run, so no ProgramRun is started.
            string[] words = WordListPicker.GetWordList(order).ToArray();

            if (expected != null)
            {
                Assert.Equal(expected.Split(' '), words);
            }
            // Whatever the order, the words must be a permutation of Trial1's words.
            Assert.Equal(WordListPicker.GetWordList(WordOrderType.Trial1).OrderBy(w => w), words.OrderBy(w => w));
            // Each word is upper-cased before it is passed to IsFixedWord.
            Assert.All(words, w => Assert.True(WordListPicker.IsFixedWord(w.ToUpperInvariant())));
        }

        // Recognition lists: the four groups of five (each with its words to recognize and its new words), shuffled as asked.
        [Theory]
        [InlineData(RecognitionWordOrderType.Standard, true, true)]
        [InlineData(RecognitionWordOrderType.RandomWithinGroups, true, false)]
        [InlineData(RecognitionWordOrderType.RandomGroupOrder, false, true)]
        [InlineData(RecognitionWordOrderType.RandomGroupOrderAndWithinGroups, false, false)]
        [InlineData(RecognitionWordOrderType.RandomFull, false, false)]
        public void RecognitionOrderKeepsWhatIsNotShuffled(RecognitionWordOrderType order, bool groupsInPlace, bool wordsInPlace)
        {
            string[] words = WordListPicker.GetRecognitionWordList(order).ToArray();
            // Splits the twenty words into four blocks of five, by position.
            string[][] blocks = Enumerable.Range(0, 4).Select(b => words.Skip(b * 5).Take(5).ToArray()).ToArray();

            Assert.Equal(RecognitionGroups.SelectMany(g => g).OrderBy(w => w), words.OrderBy(w => w));
            // Exactly ten of the twenty words are fixed words; the other ten are new.
            Assert.Equal(10, words.Count(WordListPicker.IsFixedWord));
            // RandomFull may mix words across groups, so the one-group-per-block check is skipped
            // for it.
            if (order != RecognitionWordOrderType.RandomFull)
            {
                // each block of five is one group
                Assert.All(blocks, block => Assert.Contains(RecognitionGroups, g => g.OrderBy(w => w).SequenceEqual(block.OrderBy(w => w))));
            }
            if (groupsInPlace)
            {
                // Groups in place means block b holds group b's words, in any order.
                Assert.All(Enumerable.Range(0, 4), b => Assert.Equal(RecognitionGroups[b].OrderBy(w => w), blocks[b].OrderBy(w => w)));
            }
            if (wordsInPlace)
            {
                // Words in place means each block repeats some group's exact order, while the
                // group's position may still vary.
                Assert.All(blocks, block => Assert.Contains(RecognitionGroups, g => g.SequenceEqual(block)));
            }
        }
    }
}
