using System;
using System.IO;
using System.Linq;
using ACT.WordList;
using LightJson;
using RALNOFEN.IO;
using RALNOFEN.Study;
using RALNOFEN.UI.Panels;
using Program.Tests.Web;
using Study;
using UnityEngine.UI;
using Xunit;
using static Program.Tests.ProgramRun;
using static Program.Tests.Reports.ReportRun;

namespace Program.Tests.Reports
{
    public class UploadTests
    {
        // The user's study, whose logs are staged for upload (the default)
        private static TitleScreenUI SignInToStudy(ProgramRun run)
        {
            TitleScreenUI title = SignIn(run, "Ann");
            RALNOFENScience.Organization = "org";
            RALNOFENScience.Study = "study";
            // Saved so the organization and study set after sign-in stay with the user.
            RALNOFEN.Users.PlayerData.Save();
            return title;
        }

        private static StatusPanel Status(ProgramRun run) => Field<StatusPanel>(run.Menu, "statusPanel");

        // The user's protocol: one session of these elements.
        private static void WriteSession(params SessionElement[] elements)
        {
            // "Sessions" is an array of sessions, each an array of elements; here there is one
            // session.
            JsonObject set = new JsonObject
            {
                { "Version", 1 },
                { "Protocols", new JsonObject { { "1", new JsonObject { { "Name", "Study" },
                    { "Sessions", new JsonArray(new JsonArray(elements.Select(e => (JsonValue)e.ToJSONObject()).ToArray())) } } } } }
            };
            // Written before sign-in in each test, so the session button runs this protocol.
            File.WriteAllText(DataManagement.PathForDataFile("Protocols", "Default.json"), set.ToString());
        }

        /// <summary>
        /// Uploads land under organization, study, then the application's name.
        /// </summary>
        private static string Server(TestServer server, string file) => Path.Combine(server.Server.UploadsFolder, "org", "study", ApplicationData.Name, file);

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SessionEndUploadsTheUsersStagedLogsThenOffersQuitIfAsked(bool showQuitButton)
        {
            using var server = new TestServer();
            using var run = new ProgramRun();
            WriteSession(new EndSessionElement("Thank you", 0, showQuitButton));
            TitleScreenUI title = SignInToStudy(run);
            // The status panel from startup is waited out first, so its showing later belongs to
            // the session end's upload.
            Assert.True(Web.Web.Until(() => !Status(run).gameObject.activeSelf));

            Press(title, "sessionButton");
            InstructionsPanelUI lockdown = null;
            Assert.True(run.Until(() => (lockdown = run.Find<InstructionsPanelUI>()) != null && Field<Text>(lockdown, "titleText").text == "Session Completed", 600));
            Button quit = Field<Button>(lockdown, "continueButton");
            // While the upload runs, the status panel shows and Quit stays hidden even when it was
            // asked for.
            Assert.True(Status(run).gameObject.activeSelf);
            Assert.False(quit.gameObject.activeSelf);

            Assert.True(Web.Web.Until(() => !Status(run).gameObject.activeSelf, 20));

            // The session log, closed by the end element, went up and is kept as permanent
            string log = Assert.Single(server.Server.Uploads());
            string name = Path.GetFileName(log);
            Assert.Contains("_SessionLog_", name);
            // Uploaded logs are moved out of staging, not copied.
            Assert.Empty(Directory.GetFiles(LogDirectories.UserStagingDirectory("Ann")));
            // The permanent copy must match the server's byte for byte.
            Assert.Equal(File.ReadAllBytes(Server(server, name)), File.ReadAllBytes(Path.Combine(LogDirectories.UserPermanentDirectory("Ann"), name)));
            Assert.Equal(showQuitButton, quit.gameObject.activeSelf && quit.interactable);
            // The button is labelled Quit whether or not it is shown.
            Assert.Equal("Quit", quit.GetComponentInChildren<Text>().text);
            Assert.True(run.Errors.Count == 0, string.Join("\n----\n", run.Errors));
        }

        [Fact]
        public void SessionEndWithoutAServerKeepsTheLogsStagedAndStillOffersQuit()
        {
            using var run = new ProgramRun();
            WriteSession(new EndSessionElement("Thank you", 0, true));
            Press(SignInToStudy(run), "sessionButton");
            Button quit = null;
            // Without a server, Quit still appears once the upload gives up.
            Assert.True(Web.Web.Until(() => run.Find<InstructionsPanelUI>() is InstructionsPanelUI p && (quit = Field<Button>(p, "continueButton")).gameObject.activeSelf, 20));

            // Nothing is uploaded, so the session log stays staged and nothing is made permanent.
            Assert.Single(Logs("Staging"));
            Assert.Empty(Logs("Permanent"));
            Assert.False(Status(run).gameObject.activeSelf);
            Assert.True(run.Errors.Count == 0, string.Join("\n----\n", run.Errors));
        }

        /// <summary>
        /// "Staging" picks the staging folder, and any other word picks the permanent one.
        /// </summary>
        private static string[] Logs(string folder) => Directory.GetFiles(folder == "Staging" ? LogDirectories.UserStagingDirectory("Ann") : LogDirectories.UserPermanentDirectory("Ann"));

        private static void Record(ProgramRun run, TitleScreenUI title)
        {
            RunFromTitle(run, title, "Recall", new WordListRecallStageInfo { StageLabel = "Recall", TitleText = "Recall", InstructionsText = "Say the words", RecallTimeLimit = 90 });
            WordListTaskEngine engine = run.Find<WordListTaskEngine>();
            Button next = Field<Button>(engine, "continueButton");
            Assert.True(run.Until(() => next.gameObject.activeSelf && next.interactable, 600));
            run.Frames(60);
            next.onClick.Invoke();
        }

        [Fact]
        public void WordListRecordingIsUploadedAndKeptAsPermanent()
        {
            using var server = new TestServer();
            using var run = new ProgramRun();
            TitleScreenUI title = SignInToStudy(run);
            Assert.True(Web.Web.Until(() => !Status(run).gameObject.activeSelf));

            Record(run, title);
            // Waits for both the upload and the move to permanent, which can finish at different
            // times.
            Assert.True(Web.Web.Until(() => server.Server.Uploads().Any(u => u.EndsWith(".ogg")) && Directory.GetFiles(LogDirectories.UserPermanentDirectory("Ann"), "*.ogg").Length == 1));

            string kept = Assert.Single(Directory.GetFiles(LogDirectories.UserPermanentDirectory("Ann"), "*.ogg"));
            Assert.StartsWith("Ann_001_", Path.GetFileName(kept));
            Assert.Equal(File.ReadAllBytes(kept), File.ReadAllBytes(Server(server, Path.GetFileName(kept))));
            Assert.Empty(Directory.GetFiles(LogDirectories.UserStagingDirectory("Ann"), "*.ogg"));
            Assert.True(run.Errors.Count == 0, string.Join("\n----\n", run.Errors));
        }

        [Fact]
        public void WordListRecordingWithoutAServerFailsAsOfflineAndStaysStaged()
        {
            using var run = new ProgramRun();
            TitleScreenUI title = SignInToStudy(run);

            Record(run, title);
            // The failed upload surfaces as an error, which is what the wait is for.
            Assert.True(Web.Web.Until(() => run.Errors.Count > 0));

            string staged = Assert.Single(Directory.GetFiles(LogDirectories.UserStagingDirectory("Ann"), "*.ogg"));
            Assert.Empty(Directory.GetFiles(LogDirectories.UserPermanentDirectory("Ann"), "*.ogg"));
            // The task reports the failed upload as it reports any: here, that the server can't be reached
            Assert.StartsWith($"Failed to upload \"{staged}\". Response Code: 0, Error: ", Assert.Single(run.Errors));
        }
    }
}
