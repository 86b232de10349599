using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LightJson;
using RALNOFEN.Audio.Visualization;
using RALNOFEN.Reports;
using RALNOFEN.Scripting;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Program.Tests.ProgramRun;
using static Program.Tests.Reports.ReportRun;

namespace Program.Tests.Reports
{
    public class ReportTests
    {
        [Fact]
        public void ReportIsSavedAsTheUsersBatteryReportAndFoundAgainInViewReports()
        {
            using var run = new ProgramRun();
            TitleScreenUI title = SignIn(run, "Ann");
            // The script leaves score = 6 + 1 = 7 and grade = "good", the values checked in the
            // saved JSON and in View Reports.
            RunFromTitle(run, title, "Hearing",
                Script("global int score = 0;\nglobal string grade = \"\";\nvoid Run()\n{\n    score = 6 + 1;\n    grade = \"good\";\n}"),
                Report("Results", ("score", "Score"), ("grade", "Grade")));

            ReportPanelUI report = run.Find<ReportPanelUI>();
            Assert.NotNull(report);
            Press(report, "continueButton");
            run.Frames(10);
            Assert.True(BatteryEnded());

            string saved = Assert.Single(SavedReports(run));
            // The report is kept under PersistentData/BatteryReports/<user>.
            Assert.Equal(Path.Combine("BatteryReports", "Ann"), Path.GetRelativePath(Path.Combine(run.DataFolder, "PersistentData"), Path.GetDirectoryName(saved)));
            Assert.StartsWith("Hearing_", Path.GetFileName(saved));
            JsonObject json = JsonValue.Parse(File.ReadAllText(saved)).AsJsonObject;
            Assert.Equal("Ann", json["User"].AsString);
            Assert.Equal("Hearing", json["Battery"].AsString);
            Assert.Equal(7, json["Variables"]["score"].AsInteger);
            Assert.Equal("good", json["Variables"]["grade"].AsString);

            // The program starts again over the same data; the user opens View Reports from the title window
            using var again = new ProgramRun(dataFolder: run.DataFolder);
            Press(SignIn(again, "Ann"), "viewReportsButton");
            again.Frames(30);
            ViewReportsPanelUI view = again.Find<ViewReportsPanelUI>();
            // The dropdown lists reports by file name without ".json", and lists only this one.
            Assert.Equal(new[] { Path.GetFileNameWithoutExtension(saved) }, Field<Dropdown>(view, "reportDropdown").options.Select(o => o.text));
            string text = Field<Text>(view, "reportText").text;
            Assert.StartsWith("Hearing - Ann", text);
            Assert.Contains("score: 7", text);
            // String values are shown quoted and numbers are not.
            Assert.Contains("grade: \"good\"", text);
            Assert.True(run.Errors.Count == 0, string.Join("\n----\n", run.Errors));
        }

        // A battery's report as BatteryManager records one: its variables, saved when it changes
        private static void SaveReport(string user, string battery, DateTime start, int score, DateTime written)
        {
            ReportElement report = new ReportElement(user, battery, start);
            report.Record("score", score);
            report.SaveIfNecessary();
            // Saving stamps the file with the current time, so the write time is set afterwards.
            // The list is ordered by this time.
            File.SetLastWriteTimeUtc(report.FilePath, written);
        }

        [Theory]
        [InlineData("Ann", "Memory_20260102_090000 5|Hearing_20260101_090000 3")]
        [InlineData("Cy", "")]
        public void ViewReportsListsOnlyTheUsersReportsNewestFirstAndShowsTheChosenOne(string user, string expected)
        {
            using var run = new ProgramRun();
            DateTime now = DateTime.UtcNow;
            // Ann's Memory report was written now and Hearing a day ago, so Memory comes first.
            // Bob's report, newest of all, must not appear for Ann or Cy.
            SaveReport("Ann", "Hearing", new DateTime(2026, 1, 1, 9, 0, 0), 3, now.AddDays(-1));
            SaveReport("Ann", "Memory", new DateTime(2026, 1, 2, 9, 0, 0), 5, now);
            SaveReport("Bob", "Hearing", new DateTime(2026, 1, 3, 9, 0, 0), 9, now);

            Press(SignIn(run, user), "viewReportsButton");
            run.Frames(30);
            ViewReportsPanelUI view = run.Find<ViewReportsPanelUI>();
            Dropdown reports = Field<Dropdown>(view, "reportDropdown");
            Text text = Field<Text>(view, "reportText");

            string[] shown = expected.Split('|', StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(shown.Select(s => s.Split(' ')[0]), reports.options.Select(o => o.text));
            if (shown.Length == 0)
            {
                Assert.Equal("No reports saved.", text.text);
            }
            // Goes from the last index down because Unity's Dropdown raises its change only when
            // the value differs. Index 0 is already selected, so setting it first would show
            // nothing new.
            for (int i = shown.Length - 1; i >= 0; i--)
            {
                reports.value = i;
                // "Memory_20260102_090000" split at '_' gives "Memory", so the text starts "Memory
                // - Ann".
                Assert.StartsWith(shown[i].Split('_')[0] + " - " + user, text.text);
                Assert.Contains("score: " + shown[i].Split(' ')[1], text.text);
            }
            Assert.True(run.Errors.Count == 0, string.Join("\n----\n", run.Errors));
        }

        // Each element shows its variable's value, or its plot for plot points; what it cannot show is logged and left out
        [Fact]
        public void ReportShowsValuesAndPlotsAndLogsTheElementsItCannotShow()
        {
            using var run = new ProgramRun();
            GlobalRuntimeContext context = new GlobalRuntimeContext();
            context.AddOrSetValue("curve", typeof(List<PlotPoint>), new List<PlotPoint> { new PlotPoint(0, 1), new PlotPoint(1, 3), new PlotPoint(2, 2) });
            context.AddOrSetValue("score", typeof(int), 3);
            ReportStageInfo report = Report("Results", ("score", "Score"), ("absent", "Absent"), ("curve", "Curve"), ("missing", "Missing"), ("score", "Score Plot"), ("score", "Score Float"));
            // Elements 2 to 4 ask for plots: "curve" holds plot points, "missing" has no value,
            // and "score" is an int. Element 5 asks for a float, a type a report cannot show.
            report.Elements[2].type = report.Elements[3].type = report.Elements[4].type = typeof(List<PlotPoint>);
            report.Elements[5].type = typeof(float);

            run.Menu.InitiateReport(report, context);
            run.Frames(30);

            GameObject area = Field<GameObject>(run.Find<ReportPanelUI>(), "widgetArea");
            List<string> texts = area.GetComponentsInChildren<Text>().Select(t => t.text).ToList();
            // A shown element is its label followed by its value as the next text.
            Assert.Equal("3", texts[texts.IndexOf("Score:") + 1]);
            // A missing key with the default type is still shown, as "Value not found", and logs
            // nothing. A missing plot key is logged and left out.
            Assert.Equal("Value not found", texts[texts.IndexOf("Absent:") + 1]);
            Assert.Contains("Curve:", texts);
            Assert.DoesNotContain("Missing:", texts);
            Assert.DoesNotContain("Score Plot:", texts);
            Assert.DoesNotContain("Score Float:", texts);
            // Only "curve" gets a plot, and something must be drawn on it: at least one pixel is
            // not white.
            Texture2D plot = (Texture2D)Assert.Single(area.GetComponentsInChildren<RawImage>()).texture;
            Assert.Contains(plot.GetPixels(), p => p != Color.white);
            // The errors come in element order: "missing", then "score" as a plot, then "score" as
            // a float.
            Assert.Collection(run.Errors,
                e => Assert.StartsWith("Key not found: missing", e),
                e => Assert.StartsWith("Key wrong type. Expected", e),
                e => Assert.StartsWith("KeyType unsupported: System.Single", e));
        }
    }
}
