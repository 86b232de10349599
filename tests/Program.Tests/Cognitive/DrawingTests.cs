/*
 * Runs drawing stages (freehand and copy) through a one-stage battery, draws strokes with
 * CognitiveRun.Draw and checks what the task records. The checks cover the logged list of drawing
 * kinds, the saved PNG files and the compressed event log. Start waits for the engine to finish
 * starting before any stroke, and Images reads the Type of each entry from the JSON array in the
 * sixth field of the single DrawingTask event.
 */
using System.IO;
using System.Linq;
using ACT.Drawing;
using LightJson.Serialization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Cognitive
{
    public class DrawingTests
    {
        private static DrawingTaskEngine Start(ProgramRun run, DrawingBaseStageInfo stage)
        {
            CognitiveRun.RunStage(run, stage);
            var engine = run.Find<DrawingTaskEngine>();
            // Strokes begin only after the engine's private starting flag turns false, within 600
            // frames.
            CognitiveRun.WaitFor(run, () => !ProgramRun.Field<bool>(engine, "starting"), 600, "the drawing canvas");
            return engine;
        }

        private static DrawingImageClient Canvas(DrawingTaskEngine engine) => ProgramRun.Field<DrawingImageClient>(engine, "drawingImageClient");

        // The kinds of the drawings the task logged ("Submit", "Clear"), in order.
        private static string[] Images(ProgramRun run)
        {
            string line = Assert.Single(CognitiveRun.Events(run, "DrawingTask"));
            // Assert.Single also fails if the task logged more than one DrawingTask event.
            return JsonReader.Parse(line.Split('|')[5]).AsJsonArray.Select(i => i["Type"].AsString).ToArray();
        }

        [Fact]
        public void FreehandDrawingsAreSubmittedSavedAndLogged()
        {
            using var run = new ProgramRun();
            // SubmitMultiple shows the submit button, which the next line checks.
            var engine = Start(run, new DrawingFreehandStageInfo { StageLabel = "Draw", TimeLimit = 600, SubmitMultiple = true, AllowErase = true });
            Assert.True(ProgramRun.Field<Button>(engine, "submitButton").gameObject.activeSelf);

            // The points are in canvas pixels, so this is a diagonal stroke from (20,20) to
            // (80,80).
            CognitiveRun.Draw(run, Canvas(engine), new Vector2(20, 20), new Vector2(50, 50), new Vector2(80, 80));
            ProgramRun.Click(engine, "submitButton");
            ProgramRun.Click(engine, "submitButton");  // an empty canvas submits nothing
            CognitiveRun.Draw(run, Canvas(engine), new Vector2(20, 70), new Vector2(80, 70));
            ProgramRun.Click(engine, "continueButton"); // the drawing on the canvas goes in with the end
            run.Frames(5);

            Assert.Equal(new[] { "Submit", "Submit" }, Images(run));
            string logs = Path.Combine(run.DataFolder, "PersistentData", "Logs");
            // One PNG comes from the submit and one from the drawing that went in with continue.
            string[] pngs = Directory.GetFiles(logs, "*SubmittedDrawing*.png", SearchOption.AllDirectories);
            Assert.Equal(2, pngs.Length);
            // The 2×2 size is only a starting size, because LoadImage replaces the texture's size
            // with the PNG's own.
            var first = new Texture2D(2, 2);
            Assert.True(first.LoadImage(File.ReadAllBytes(pngs.OrderBy(p => p).First())));
            // The diagonal spans 60 pixels each way before cropping.
            Assert.True(first.width > 20 && first.height > 20);   // the diagonal line's extent, cropped
            // The task's events are written once, as a single gzipped file.
            Assert.Single(Directory.GetFiles(logs, "*DrawingTaskEvents*.gz", SearchOption.AllDirectories));
            Assert.Empty(run.Errors);
        }
    
        // The copy stage shows the picture it names; the copy goes in with the end.
        [Fact]
        public void CopyShowsItsPictureAndLogsTheCopy()
        {
            using var run = new ProgramRun();
            // ExampleDrawing names the texture the example panel shows.
            var engine = Start(run, new DrawingCopyStageInfo { StageLabel = "Copy", ExampleDrawing = "Cube", TimeLimit = 600 });
            Assert.True(ProgramRun.Field<GameObject>(engine, "exampleImagePanel").activeSelf);
            Assert.Equal("Cube", ProgramRun.Field<RawImage>(engine, "exampleImage").texture.name);

            CognitiveRun.Draw(run, Canvas(engine), new Vector2(20, 20), new Vector2(80, 80));
            ProgramRun.Click(engine, "continueButton");
            run.Frames(5);

            Assert.Equal(new[] { "Submit" }, Images(run));
            Assert.Empty(run.Errors);
        }

        [Fact]
        public void ClearAsksFirstAndLogsTheClearedDrawing()
        {
            using var run = new ProgramRun();
            // Only one drawing can be submitted, and erasing is left unset.
            var engine = Start(run, new DrawingFreehandStageInfo { StageLabel = "Draw", TimeLimit = 600, SubmitMultiple = false });
            var canvas = Canvas(engine);

            CognitiveRun.Draw(run, canvas, new Vector2(20, 20), new Vector2(80, 80));
            ProgramRun.Click(engine, "clearButton");
            CognitiveRun.AnswerDialog(2);                 // Cancel: the drawing stays
            // A non-null cropped texture means the strokes are still on the canvas; after the
            // confirm on the next lines it becomes null.
            Assert.NotNull(canvas.GetCroppedTexture());
            ProgramRun.Click(engine, "clearButton");
            CognitiveRun.AnswerDialog(1);                 // Confirm
            Assert.Null(canvas.GetCroppedTexture());
            ProgramRun.Click(engine, "continueButton");  // nothing left to submit

            // The cleared drawing is logged with the kind Clear, and no Submit follows because the
            // canvas was empty.
            Assert.Equal(new[] { "Clear" }, Images(run));
            // The cleared drawing is saved as a PNG, found by searching the whole data folder.
            Assert.Single(Directory.GetFiles(run.DataFolder, "*ClearedDrawing*.png", SearchOption.AllDirectories));
        }
    }
}
