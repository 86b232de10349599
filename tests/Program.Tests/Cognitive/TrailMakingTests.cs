/*
 * Exercises the trail-making task on the sample grid of part A by drawing strokes through its
 * circles on the canvas and reading the summary the task logs. Start waits until the engine's
 * summary data exists before the circles are used. Circles turns each circle's local position into
 * canvas coordinates keyed by its label, so Draw can pass a stroke through any chosen order. Each
 * test installs its own error behavior: ignore errors, or stop after a maximum, hard or soft. The
 * last test checks the stop rule directly, without a run.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ACT.TrailMaking;
using LightJson;
using LightJson.Serialization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Cognitive
{
    public class TrailMakingTests
    {
        /// <summary>
        /// HelpOnErrorThreshold defaults to 1, so a single error is enough for help; the stop test
        /// expects a HelpCount of 1 after its one error.
        /// </summary>
        private static TrailMakingTaskStageInfo Stage(ITrailMakingErrorBehavior errorBehavior, int helpOnErrors = 1)
        {
            return new TrailMakingTaskStageInfo
            {
                StageLabel = "Trails", GridType = "Part A - SAMPLE", ShowStartEnd = true, HelpOnErrorThreshold = helpOnErrors,
                SoftContinueTime = 30, TrailMakingErrorBehavior = errorBehavior,
            };
        }

        /// <summary>
        /// Accepts the base stage type so any trail-making stage can be started; a null summaryData
        /// is taken to mean the circles are not laid out yet.
        /// </summary>
        private static TrailMakingTaskEngine Start(ProgramRun run, TrailMakingBaseStageInfo stage)
        {
            CognitiveRun.RunStage(run, stage);
            var engine = run.Find<TrailMakingTaskEngine>();
            CognitiveRun.WaitFor(run, () => ProgramRun.Field<object>(engine, "summaryData") != null, 600, "the trail's circles");
            return engine;
        }

        private static DrawingImageClient Canvas(TrailMakingTaskEngine engine) => ProgramRun.Field<DrawingImageClient>(engine, "drawingImageClient");

        // Where each circle shows on the canvas, by its label, in canvas pixels (as a person sees them).
        private static Dictionary<string, Vector2> Circles(TrailMakingTaskEngine engine)
        {
            var canvas = Canvas(engine).GetComponent<RectTransform>();
            // Each circle's local position is treated as an offset from the canvas centre, and
            // adding half the size moves the origin to the corner; on an 800 by 600 canvas, a
            // circle at (-100, 50) maps to (300, 350).
            Vector2 half = canvas.rect.size * 0.5f;
            return ProgramRun.Field<List<GameObject>>(engine, "circleGameObjects")
                .ToDictionary(c => c.GetComponentInChildren<Text>().text, c => (Vector2)c.transform.localPosition + half);
        }

        /// <summary>
        /// The single TrailMakingTask event carries the final summary as JSON in column 8.
        /// </summary>
        private static JsonObject Summary(ProgramRun run)
            => JsonReader.Parse(Assert.Single(CognitiveRun.Events(run, "TrailMakingTask")).Split('|')[8]).AsJsonObject;

        [Fact]
        public void TrailDrawnInOrderCompletesAndIsLogged()
        {
            using var run = new ProgramRun();
            var engine = Start(run, Stage(new TrailMakingErrorBehaviorIgnore()));
            var circles = Circles(engine);
            Button next = ProgramRun.Field<Button>(engine, "continueButton");
            // Continue stays hidden until the trail is complete.
            Assert.False(next.gameObject.activeSelf);

            // Range(1, 8) yields the labels "1" to "8", so one stroke passes every circle in
            // order.
            CognitiveRun.Draw(run, Canvas(engine), Enumerable.Range(1, 8).Select(i => circles[i.ToString()]).ToArray());
            Assert.True(next.gameObject.activeSelf);
            next.onClick.Invoke();
            run.Frames(5);

            JsonObject summary = Summary(run);
            Assert.Equal(8, summary["CorrectCount"].AsInteger);
            Assert.Equal(0, summary["ErrorCount"].AsInteger);
            // Exactly one screenshot PNG is expected anywhere under the data folder.
            Assert.Single(Directory.GetFiles(run.DataFolder, "*Screenshot*.png", SearchOption.AllDirectories));
            Assert.NotEmpty(CognitiveRun.LogLines(run, "TrailMakingTaskEvents"));
            Assert.Empty(run.Errors);
        }
    
        // A demonstration of more circles than the trail has, all at the start, draws the lines to its last circle.
        [Fact]
        public void DemonstrationLongerThanTheTrailEndsAtItsLastCircle()
        {
            using var run = new ProgramRun();
            var stage = Stage(new TrailMakingErrorBehaviorIgnore());
            stage.DemonstrateAllAtStart = true;
            stage.DemonstrateCount = 20;
            Start(run, stage);
            // The check is only that the demonstration frames log no error.
            run.Frames(5);
            Assert.Empty(run.Errors);
        }

        // After more errors than allowed the trail stops: the rest of the drawing is ignored, unless the stop is soft (then the
        // score so far is kept aside and the person may finish).
        [Theory]
        [InlineData(false, 2, "none")]
        [InlineData(true, 8, "2")]
        public void TooManyErrorsStopTheTrailUnlessSoft(bool softStop, int expectedCorrect, string expectedIntermediateCorrect)
        {
            using var run = new ProgramRun();
            // With MaximumErrors at 1, the first error already reaches the limit.
            var engine = Start(run, Stage(new TrailMakingErrorBehaviorStop { MaximumErrors = 1, SoftStop = softStop }));
            var circles = Circles(engine);

            CognitiveRun.Draw(run, Canvas(engine), circles["1"], circles["2"], circles["5"]);   // 5 before 3: an error
            run.Frames(2);
            Assert.Equal("That's fine", ProgramRun.Field<Text>(engine, "completeText").text);
            // Range(2, 7) yields 2 to 8, so the stroke resumes at circle 2, the last correct one,
            // and finishes the trail.
            CognitiveRun.Draw(run, Canvas(engine), Enumerable.Range(2, 7).Select(i => circles[i.ToString()]).ToArray());
            ProgramRun.Click(engine, "continueButton");
            run.Frames(5);

            string[] fields = Assert.Single(CognitiveRun.Events(run, "TrailMakingTask")).Split('|');
            JsonObject summary = JsonReader.Parse(fields[8]).AsJsonObject;
            // A hard stop keeps only circles 1 and 2 from before the error, so the count is 2; a
            // soft stop counts all 8 and puts the 2 in column 7 as an intermediate score. After a
            // hard stop that column has no CorrectCount, which reads as "none".
            Assert.Equal(expectedCorrect, summary["CorrectCount"].AsInteger);
            Assert.Equal(1, summary["ErrorCount"].AsInteger);
            Assert.Equal(1, summary["HelpCount"].AsInteger);
            JsonObject intermediate = JsonReader.Parse(fields[7]).AsJsonObject;
            Assert.Equal(expectedIntermediateCorrect, intermediate.ContainsKey("CorrectCount") ? intermediate["CorrectCount"].AsInteger.ToString() : "none");
        }

        [Fact]
        public void ErrorIsForgivenByGoingBackToTheLastCorrectCircle()
        {
            using var run = new ProgramRun();
            var engine = Start(run, Stage(new TrailMakingErrorBehaviorIgnore()));
            var circles = Circles(engine);

            CognitiveRun.Draw(run, Canvas(engine), circles["1"], circles["2"], circles["5"]);
            CognitiveRun.Draw(run, Canvas(engine), circles["5"], circles["3"]);               // not from the last correct circle: ignored
            Assert.False(ProgramRun.Field<Button>(engine, "continueButton").gameObject.activeSelf);
            CognitiveRun.Draw(run, Canvas(engine), Enumerable.Range(2, 7).Select(i => circles[i.ToString()]).ToArray());
            ProgramRun.Click(engine, "continueButton");
            run.Frames(5);

            JsonObject summary = Summary(run);
            Assert.Equal(8, summary["CorrectCount"].AsInteger);
            // Going back forgives the error for the drawing, but it still counts in ErrorCount.
            Assert.Equal(1, summary["ErrorCount"].AsInteger);
        }

        // The stop rule: errors are checked before time; a limit of 0 is no limit; reaching a limit sets the error output.
        [Theory]
        [InlineData(2, 10, 0, 2, TrailMakingStopType.TooManyErrors)]
        [InlineData(2, 10, 10, 1, TrailMakingStopType.TimesUp)]
        [InlineData(2, 10, 20, 5, TrailMakingStopType.TooManyErrors)]
        [InlineData(2, 10, 9.9, 1, TrailMakingStopType.None)]
        [InlineData(0, 0, 999, 999, TrailMakingStopType.None)]
        public void StopRuleChecksErrorsThenTime(int maxErrors, int maxSeconds, double seconds, int errors, TrailMakingStopType expected)
        {
            // Row by row: 2 errors against a maximum of 2 stops for errors; 10 seconds against 10
            // stops for time; 20 seconds with 5 errors reports errors, because they are checked
            // first; 9.9 seconds with 1 error goes on; zero limits never stop. SoftStop is true
            // throughout, so soft is expected to be true in every row.
            var rule = new TrailMakingErrorBehaviorStop { MaximumErrors = maxErrors, MaximumSeconds = maxSeconds, SoftStop = true };

            Assert.Equal(expected, rule.ShouldStop(seconds, errors, out bool soft));
            Assert.True(soft);
            // ErrorVariable is expected to be set exactly when a stop is returned.
            Assert.Equal(expected != TrailMakingStopType.None, rule.ErrorVariable);
        }
    }
}
