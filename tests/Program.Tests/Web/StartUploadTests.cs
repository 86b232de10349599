/*
 * Tests what starting the program does against a local TestServer. The server's version check
 * either passes quietly or leaves a "Please Update" dialog open. Finished session logs are
 * uploaded byte for byte and moved from the user's staging folder to the permanent one. With the
 * server stopped, the start still completes and the logs stay staged. FinishedLog must run before
 * Web.StartProgram, so those tests build ProgramRun with start: false. Each test treats the status
 * panel going inactive as the sign that the start has finished.
 */
using System.IO;
using System.Linq;
using RALNOFEN.IO;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using Study;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Program.Tests.Web
{
    public class StartUploadTests
    {
        // A user of a study with one finished session log waiting in the staging folder.
        private static string FinishedLog()
        {
            PlayerData.UserName = "Ann";
            RALNOFENScience.Organization = "org";
            RALNOFENScience.Study = "study";
            PlayerData.Save();
            LogManager.LogSessionBattery("Battery A", 1, true);
            LogManager.ClearAllLogs();
            // Assert.Single fails unless exactly one file is staged for "Ann", and returns that
            // file's path.
            return Assert.Single(Directory.GetFiles(LogDirectories.UserStagingDirectory("Ann")));
        }

        /// <summary>
        /// Reads the private "statusPanel" field of the run's menu by name.
        /// </summary>
        private static StatusPanel Status(ProgramRun run) => ProgramRun.Field<StatusPanel>(run.Menu, "statusPanel");

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void VersionCheckAtStartAcceptsTheVersionOrAsksForAnUpdate(bool accepted)
        {
            using (TestServer server = new TestServer())
            {
                // The server accepts either the running version or an unrelated version string, so
                // the running version is rejected in the false case.
                server.Server.AcceptedVersions.Add(accepted ? Application.version : "0.0.0-retired");
                using ProgramRun run = new ProgramRun();
                Web.AnswerRecalibration();
                Assert.True(Web.Until(() => !Status(run).gameObject.activeSelf));

                Assert.Equal(!accepted, ModalDialog.Instance.IsShowing);
                if (!accepted)
                {
                    Assert.Equal("Please Update", ModalDialog.Instance.Title);
                }
            }
        }

        [Fact]
        public void StartUploadsFinishedLogsAndKeepsThemAsPermanent()
        {
            using (TestServer server = new TestServer())
            using (ProgramRun run = new ProgramRun(start: false))
            {
                string log = FinishedLog();
                byte[] content = File.ReadAllBytes(log);

                Web.StartProgram();
                Assert.True(Web.Until(() => server.Server.Uploads().Count == 1 && !Status(run).gameObject.activeSelf));

                // The upload key is organization, study, application name and file name, so with
                // FinishedLog's values it starts with "org/study/".
                Assert.Equal($"org/study/{ApplicationData.Name}/{Path.GetFileName(log)}", server.Server.Uploads().Single());
                Assert.Equal(content, File.ReadAllBytes(Path.Combine(server.Server.UploadsFolder, server.Server.Uploads().Single())));
                Assert.Empty(Directory.GetFiles(LogDirectories.UserStagingDirectory("Ann")));
                Assert.Equal(content, File.ReadAllBytes(Path.Combine(LogDirectories.UserPermanentDirectory("Ann"), Path.GetFileName(log))));
                Assert.False(ModalDialog.Instance.IsShowing);
                Assert.Empty(run.Errors);
            }
        }

        [Fact]
        public void StartWithTheServerDownGoesOnOfflineAndKeepsLogsStaged()
        {
            using (TestServer server = new TestServer())
            using (ProgramRun run = new ProgramRun(start: false))
            {
                string log = FinishedLog();
                // The server is stopped before the start so that every request fails.
                server.Server.Stop();

                Web.StartProgram();
                Assert.True(Web.Until(() => !Status(run).gameObject.activeSelf));
                // Extra frames give a late upload or dialog time to appear before the checks.
                run.Frames(10);

                Assert.True(File.Exists(log));
                Assert.False(ModalDialog.Instance.IsShowing);
                Assert.Empty(Directory.GetFiles(LogDirectories.UserPermanentDirectory("Ann")));
            }
        }
    }
}
