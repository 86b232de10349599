/*
 * Runs the AVDAT task with visual letters through a one-stage battery and checks how the sequence
 * length grows and how the end is scored. WriteDigits puts ten tone WAV files in the module folder
 * before the stage starts. Trial then watches the engine's private display text, collects each new
 * letter and presses the matching keypad buttons, either as shown or with the first two swapped.
 * Each test reads the single AvdatTask event and parses its seventh field as JSON for the Total
 * counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LightJson;
using LightJson.Serialization;
using Stimuli;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Cognitive
{
    public class AvdatTests
    {
        // The AVDAT module as the download leaves it: Modules/AVDAT/Digit_00.wav .. Digit_09.wav (here a short tone each).
        private static void WriteDigits(ProgramRun run)
        {
            string folder = Path.Combine(run.DataFolder, "PersistentData", "Modules", "AVDAT");
            Directory.CreateDirectory(folder);
            // 1600 samples at 16000 Hz make each tone last 0.1 s.
            const int rate = 16000, count = 1600;
            for (int digit = 0; digit < 10; digit++)
            {
                using var writer = new BinaryWriter(File.Create(Path.Combine(folder, $"Digit_{digit:D2}.wav")));
                // This is a 44-byte PCM WAV header. The RIFF size is 36 plus the data bytes (36 +
                // 3200 = 3236), followed by a 16-byte fmt chunk for format 1, one channel, byte
                // rate 32000, block align 2 and 16 bits per sample.
                writer.Write("RIFF".ToCharArray()); writer.Write(36 + count * 2); writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(rate); writer.Write(rate * 2);
                writer.Write((short)2); writer.Write((short)16); writer.Write("data".ToCharArray()); writer.Write(count * 2);
                for (int i = 0; i < count; i++)
                {
                    // Digit d sounds at 300 + 50·d Hz, so digit 0 is 300 Hz and digit 9 is 750 Hz,
                    // at about a quarter of full scale (8000 of 32767).
                    writer.Write((short)(8000 * Math.Sin(2 * Math.PI * (300 + 50 * digit) * i / rate)));
                }
            }
        }

        // Watches the letters go by, then keys them in (as shown, or with the first two swapped).
        private static void Trial(ProgramRun run, AvdatTaskEngine engine, bool correct)
        {
            Text display = ProgramRun.Field<Text>(engine, "displayText");
            Button submit = ProgramRun.Field<Button>(engine, "submitButton");
            var letters = ProgramRun.Field<Button[]>(engine, "letterButtons");
            var shown = new List<string>();
            string last = null;
            CognitiveRun.WaitFor(run, () =>
            {
                // A hidden display reads as null, so a letter shown twice with a blank between is
                // recorded twice. Only a change to a new non-null value is collected, and "?" and
                // "X" are never collected.
                string now = display.gameObject.activeSelf ? display.text : null;
                if (now != last && now != null && now != "?" && now != "X")
                {
                    shown.Add(now);
                }
                last = now;
                // The watch ends when the keypad's submit button appears.
                return submit.gameObject.activeSelf;
            }, 600, "the keypad");
            // A wrong answer swaps shown[0] and shown[1], so at least two letters must have been
            // collected.
            if (!correct)
            {
                (shown[0], shown[1]) = (shown[1], shown[0]);
            }
            foreach (string letter in shown)
            {
                // Each letter is pressed on the button whose child label matches it; First throws
                // if no button carries that text.
                letters.First(b => b.GetComponentInChildren<Text>().text == letter).onClick.Invoke();
            }
            submit.onClick.Invoke();
        }

        private static AvdatTaskEngine Start(ProgramRun run, int minimumLength)
        {
            // The tone files are written before the battery starts, so the module's files are in
            // place when the stage begins.
            WriteDigits(run);
            // Sequences start at two letters and stop at three, with one trial per length and one
            // right answer needed to pass it.
            CognitiveRun.RunStage(run, new AvdatStageInfo
            {
                StageLabel = "AVDAT", StartingLength = 2, MinimumLength = minimumLength, MaximumLength = 3, ItemShowTimeMS = 300, ItemBlankTimeMS = 100,
                AvdatModalityType = new AvdatSingleModalityType { StimulusType = "Visual", IsCued = false, TrialsPerLength = 1, MinimumCorrectTrials = 1 },
            });
            return run.Find<AvdatTaskEngine>();
        }

        [Fact]
        public void VisualSequencesLengthenUntilTheMaximumAndAreScored()
        {
            using var run = new ProgramRun();
            var engine = Start(run, 2);

            Trial(run, engine, correct: true);    // two letters
            Trial(run, engine, correct: false);   // three letters: the last length
            CognitiveRun.WaitFor(run, () => CognitiveRun.Events(run, "AvdatTask").Length == 1, 60, "the end");
            run.Frames(10);                        // the task ends once

            // The seventh field of the one event holds the JSON. One hit in two trials gives Score
            // 0.5, the longest right sequence is 2 and the last shown is 3.
            JsonObject total = JsonReader.Parse(Assert.Single(CognitiveRun.Events(run, "AvdatTask")).Split('|')[6])["Total"].AsJsonObject;
            Assert.Equal(1, total["Hits"].AsInteger);
            Assert.Equal(1, total["Misses"].AsInteger);
            Assert.Equal(2, total["CorrectLength"].AsInteger);
            Assert.Equal(3, total["PresentedLength"].AsInteger);
            Assert.Equal(0.5, total["Score"].AsNumber);
            Assert.Empty(run.Errors);
        }
    
        // From the minimum length on, a length with too few right answers ends the task; below it the task goes on.
        [Theory]
        [InlineData(2, 2)]
        [InlineData(3, 3)]
        public void TooFewCorrectEndsOnlyFromTheMinimumLength(int minimumLength, int lastLength)
        {
            using var run = new ProgramRun();
            // With minimum 2, the first miss at length 2 ends the task. With minimum 3, the task
            // goes on to length 3, where the second miss ends it at the maximum.
            var engine = Start(run, minimumLength);

            Trial(run, engine, correct: false);
            if (lastLength == 3)
            {
                Trial(run, engine, correct: false);
            }
            CognitiveRun.WaitFor(run, () => CognitiveRun.Events(run, "AvdatTask").Length == 1, 60, "the end");

            JsonObject total = JsonReader.Parse(CognitiveRun.Events(run, "AvdatTask")[0].Split('|')[6])["Total"].AsJsonObject;
            Assert.Equal(lastLength, total["PresentedLength"].AsInteger);
            Assert.Equal(0, total["Hits"].AsInteger);
        }
    }
}
