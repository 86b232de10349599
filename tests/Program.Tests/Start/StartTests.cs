/*
 * Checks the program's first start and a restart that reuses its data folder, driving the real
 * menu through ProgramRun and reading private fields by name. On a first start the settings window
 * opens with the saved user name and a recalibration prompt, and the version check waits until
 * that prompt is answered. The restart opens on the first run's folder after the prompt was
 * answered there, and expects the check to begin with no prompt.
 */
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Startup
{
    // No stand-in server is started: the version check finds the server offline.
    public class StartTests
    {
        [Fact]
        public void FirstStart_OpensSettings_AsksToCalibrate_ThenChecksTheServerOffline()
        {
            using (ProgramRun run = new ProgramRun())
            {
                SettingsInnerPanel settings = run.Find<SettingsInnerPanel>();
                Assert.True(Ui.Shown("SettingsMenuScene"));
                Assert.Equal(PlayerData.UserName, ProgramRun.Field<InputField>(settings, "userNameInputField").text);
                Assert.True(ProgramRun.Field<UnityEngine.GameObject>(settings, "settingsFrame").activeSelf);
                Assert.False(ProgramRun.Field<CalibrationPanel>(settings, "calibrationPanel").gameObject.activeSelf);

                // Never calibrated: the prompt comes first, the version check waits for its answer
                StatusPanel status = ProgramRun.Field<StatusPanel>(run.Menu, "statusPanel");
                Assert.True(ModalDialog.Instance.IsShowing);
                Assert.Equal("Recalibration", ModalDialog.Instance.Title);
                Assert.Equal("", status.Title);

                // Answering the prompt lets the version check run; the assertion needs Until to
                // report that the status panel went hidden.
                Ui.Press(ModalDialog.Instance, "button1");
                Assert.True(Web.Web.Until(() => !status.gameObject.activeSelf));

                Assert.False(ModalDialog.Instance.IsShowing);
                Assert.Equal("Connecting", status.Title);
                // Running 600 more frames gives later startup steps time to act before run.Errors
                // is checked.
                run.Frames(600);
                Assert.Empty(run.Errors);
            }
        }

        [Fact]
        public void Restart_DoesNotAskToCalibrateAgain_AndChecksTheServerAtOnce()
        {
            using (ProgramRun first = new ProgramRun())
            {
                // The first run answers the prompt and runs ten frames; the second run opens on
                // first.DataFolder.
                Ui.Press(ModalDialog.Instance, "button1");
                first.Frames(10);

                using (ProgramRun again = new ProgramRun(true, first.DataFolder))
                {
                    StatusPanel status = ProgramRun.Field<StatusPanel>(again.Menu, "statusPanel");
                    Assert.False(ModalDialog.Instance.IsShowing);
                    Assert.Equal("Connecting", status.Title);
                    Assert.True(Web.Web.Until(() => !status.gameObject.activeSelf));
                    Assert.Empty(again.Errors);
                }
            }
        }
    }
}
