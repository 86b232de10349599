/*
 * Runs a reading-speed stage on a three-sentence story and checks that each sentence is shown
 * alone, cleared after Next, and logged as one Trial line between a Start line and an End line.
 */
using System.Linq;
using Stimuli;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Cognitive
{
    public class ReadingSpeedTests
    {
        // The story goes by a sentence at a time (each kept with its end mark); each Next is logged with its sentence.
        [Fact]
        public void StoryIsReadSentenceBySentenceAndLogged()
        {
            using var run = new ProgramRun();
            // Both the newline and the end marks split the story; the last sentence has no mark
            // and runs to the end of the text.
            CognitiveRun.RunStage(run, new ReadingSpeedStageInfo { StageLabel = "Read", Story = "The cat sat. It slept!\nThen it left", Delay = 250 });
            var engine = run.Find<ReadingSpeedTaskEngine>();
            Text story = ProgramRun.Field<Text>(engine, "storyText");

            foreach (string sentence in new[] { "The cat sat.", "It slept!", "Then it left" })
            {
                CognitiveRun.WaitFor(run, () => story.text == sentence, 60, sentence);
                ProgramRun.Click(engine, "nextButton");
                // Two frames are well within the delay, so the text is expected to still be blank.
                run.Frames(2);
                Assert.Equal("", story.text);             // off for the delay
            }
            CognitiveRun.WaitFor(run, () => CognitiveRun.LogLines(run, "ReadingSpeedTaskEvents").Any(l => l.StartsWith("End|")), 60, "the end");

            string[] lines = CognitiveRun.LogLines(run, "ReadingSpeedTaskEvents");
            Assert.Equal(new[] { "Start", "Trial", "Trial", "Trial", "End" }, lines.Select(l => l.Split('|')[0]));
            // Column 2 of each Trial line holds the sentence that was on screen when Next was
            // pressed.
            Assert.Equal(new[] { "The cat sat.", "It slept!", "Then it left" }, lines.Where(l => l.StartsWith("Trial|")).Select(l => l.Split('|')[2]));
            Assert.Empty(run.Errors);
        }
    }
}
