using System;
using System.IO;
using System.Linq;
using Cognitive.DogsAndMonkeys;
using LightJson;
using RALNOFEN.IO;
using RALNOFEN.Parameters;
using RALNOFEN.Users;
using Stimuli;
using Study;
using Xunit;
using static Program.Tests.ProgramRun;
using static Program.Tests.Reports.ReportRun;

namespace Program.Tests.Reports
{
    public class LogTests
    {
        // The logs of this name under the user's staging and permanent folders
        private static string[] Logs(string folder, string name) => Directory.GetFiles(folder, "*_" + name + "_*.log");

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void BatteryLogIsWrittenInTheUsersStagingFolderOrPermanentOneWhenLogsAreNotPushed(bool pushLogs)
        {
            using var run = new ProgramRun();
            TitleScreenUI title = SignIn(run, "Ann");
            // Set before the battery runs, since the battery's log is opened under whatever this
            // holds then.
            RALNOFENScience.PushLogs = pushLogs;
            RALNOFENScience.Organization = "org";
            RALNOFENScience.Study = "study";
            SurveyStageInfo survey = new SurveyStageInfo();
            survey.BuildPartialPropertyGroup();
            survey.HeaderText = "Mood";
            survey.ResponseVariable = "mood";
            RunFromTitle(run, title, "Daily", survey);
            Press(run.Find<SurveyPanelUI>(), "response4Button");
            run.Frames(10);
            // The index 2 and the label "Shot" are what the file-name check below looks for, as
            // "_Shot_2.png".
            string screenshot = LogManager.LogBinaryFile(new byte[] { 1, 2, 3 }, 2, "Shot", ".png");

            string used = pushLogs ? LogDirectories.UserStagingDirectory("Ann") : LogDirectories.UserPermanentDirectory("Ann");
            string other = pushLogs ? LogDirectories.UserPermanentDirectory("Ann") : LogDirectories.UserStagingDirectory("Ann");
            string log = Assert.Single(Logs(used, "BatteryEvents"));
            // The other folder must hold no file at all, so a log of any kind written there fails
            // the test, not only a battery log.
            Assert.Empty(Directory.GetFiles(other));
            // For example "Ann_001_123_BatteryEvents_01_02_03_04_05_06.log": user, "001", three
            // digits, the log's name, then six two-digit fields.
            Assert.Matches(@"^Ann_001_\d{3}_BatteryEvents_\d\d_\d\d_\d\d_\d\d_\d\d_\d\d\.log$", Path.GetFileName(log));

            // A JSON header (who, which battery, the columns of each kind of record), then one delimited record a line
            string[] lines = File.ReadAllLines(log);
            JsonObject header = JsonValue.Parse(lines[0]).AsJsonObject;
            Assert.Equal("BatteryEvents", header["Name"].AsString);
            Assert.Equal("Ann", header["User"].AsString);
            Assert.Equal("org", header["Organization"].AsString);
            Assert.Equal("study", header["Study"].AsString);
            Assert.Equal(1, header["BatteryNumber"].AsInteger);
            Assert.Equal("|", header["Delimiter"].AsString);
            // The fifth field of an Input record is its title, which here is the survey's header,
            // "Mood", as record[4] shows below.
            Assert.Equal("Title", header["Columns"]["Input"][4].AsString);
            // Pressing one response must make exactly one record after the header.
            string[] record = Assert.Single(lines.Skip(1)).Split('|');
            Assert.Equal(new[] { "Input", "Mood" }, new[] { record[0], record[4] });

            // A task's own file (a drawing, a screenshot) goes beside the logs, named by battery, run, label and index
            Assert.Equal(used, Path.GetDirectoryName(screenshot));
            Assert.Matches(@"_B1_R\d+_Shot_2\.png$", screenshot);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(screenshot));
            Assert.True(run.Errors.Count == 0, string.Join("\n----\n", run.Errors));
        }

        // ClearTaskLogs ends the task's log (its later records go nowhere until the next task opens its own);
        // ClearBatteryLogs also ends the battery's log, ClearAllLogs the session's: their next records start new files.
        [Theory]
        [InlineData("Task", 1, 1)]
        [InlineData("Battery", 1, 2)]
        [InlineData("All", 2, 2)]
        public void ClearingLogsStartsNewFilesForTheLogsItEnds(string clear, int sessionFiles, int batteryFiles)
        {
            using var run = new ProgramRun();
            PlayerData.UserName = "Ann";
            // LogManager is static, so logs an earlier test left open are ended first; otherwise
            // the file counts below would include them.
            LogManager.ClearAllLogs();
            string staging = LogDirectories.UserStagingDirectory("Ann");

            LogManager.LogSessionBattery("Daily", 1, false);
            LogManager.LogInput("Before", 0, new JsonObject());
            LogManager.CreateNewDogsAndMonkeysLog();
            LogManager.LogDogsAndMonkeysTrial(DogsAndMonkeysEngine.Stage.Title, 1, true, 0, 0, true, 0);
            switch (clear)
            {
                case "Task": LogManager.ClearTaskLogs(); break;
                case "Battery": LogManager.ClearBatteryLogs(); break;
                default: LogManager.ClearAllLogs(); break;
            }
            LogManager.LogSessionBattery("Daily", 1, true);
            LogManager.LogInput("After", 0, new JsonObject());
            LogManager.LogDogsAndMonkeysTrial(DogsAndMonkeysEngine.Stage.Title, 2, true, 0, 0, true, 0);

            // With "Task", the session and battery logs go on in their first files (1 and 1); with
            // "Battery" only the battery log starts again (1 and 2); with "All" both do (2 and 2).
            Assert.Equal(sessionFiles, Logs(staging, "SessionLog").Length);
            Assert.Equal(batteryFiles, Logs(staging, "BatteryEvents").Length);
            // However the records are split across files, there are two in all: one header line is
            // taken off per file.
            Assert.Equal(2, Logs(staging, "SessionLog").Sum(f => File.ReadAllLines(f).Length - 1));
            Assert.Equal(2, Logs(staging, "BatteryEvents").Sum(f => File.ReadAllLines(f).Length - 1));
            // Every way of clearing ends the task log, so the second trial opens no file and is
            // written nowhere. Only the first trial's log exists, with its one record.
            string task = Assert.Single(Directory.GetFiles(staging, "*.log").Except(Logs(staging, "SessionLog")).Except(Logs(staging, "BatteryEvents")));
            Assert.Single(File.ReadAllLines(task).Skip(1));
        }
    }
}
