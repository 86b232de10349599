/*
 * Tests how the menu moves between windows: pushing a window over settings or title and popping
 * back, setting a state directly, setting the shown window again, and the copy panel during a
 * switch. OpenTitle is the shared route to the title window: it optionally types a user name into
 * settings and presses Continue. After each switch the tests run frames so scenes can load or
 * unload. They then check which scenes are loaded and shown, that popping brings back the same
 * panel instance, and that run.Errors stayed empty.
 */
using RALNOFEN.Audio;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Startup
{
    public class WindowTests
    {
        /// <summary>
        /// Sets the name field's text without firing onEndEdit; the name is stored on Continue, as
        /// the first test checks through PlayerData.UserName.
        /// </summary>
        private static TitleScreenUI OpenTitle(ProgramRun run, string userName = null)
        {
            SettingsInnerPanel settings = run.Find<SettingsInnerPanel>();
            if (userName != null)
            {
                ProgramRun.Field<InputField>(settings, "userNameInputField").text = userName;
            }
            Ui.Press(settings, "continueButton");
            // Thirty frames let the title scene load before Find looks for its panel.
            run.Frames(30);
            return run.Find<TitleScreenUI>();
        }

        [Fact]
        public void Continue_SavesTheUserName_PushesTitle_AndSettingsPopsBackToTheSameWindow()
        {
            using (ProgramRun run = new ProgramRun())
            {
                SettingsInnerPanel settings = run.Find<SettingsInnerPanel>();
                TitleScreenUI title = OpenTitle(run, "alice");

                Assert.Equal("alice", PlayerData.UserName);
                Assert.True(Ui.Shown("TitleScene"));
                Assert.True(Ui.Loaded("SettingsMenuScene"));
                // After a push, settings stays loaded but hidden, which is why popping can return
                // to the same instance checked below.
                Assert.False(Ui.Shown("SettingsMenuScene"));

                Ui.Press(title, "settingsButton");
                run.Frames(30);

                // Popping unloads the pushed title scene, not just hides it.
                Assert.False(Ui.Loaded("TitleScene"));
                Assert.True(Ui.Shown("SettingsMenuScene"));
                Assert.Same(settings, run.Find<SettingsInnerPanel>());
                Assert.Equal("alice", ProgramRun.Field<InputField>(settings, "userNameInputField").text);
                Assert.Empty(run.Errors);
            }
        }

        [Fact]
        public void ManageListsEachUserOnceUnderTheNameGivenAndPicksOne()
        {
            using (ProgramRun run = new ProgramRun())
            {
                Ui.Press(OpenTitle(run, "Ada Lovelace"), "manageButton");
                run.Frames(30);
                ManagePanelUI manage = run.Find<ManagePanelUI>();
                Ui.Enter(ProgramRun.Field<InputField>(manage, "newUserInputField"), "Ben Okri");
                Ui.Press(manage, "addUserButton");

                Dropdown users = ProgramRun.Field<Dropdown>(manage, "userDropdown");
                // The expected list holds the typed user, the added user and the existing Default,
                // in that order, with the newly added user selected.
                Assert.Equal(new[] { "Ada Lovelace", "Ben Okri", "Default" }, users.options.ConvertAll(o => o.text));
                Assert.Equal("Ben Okri", users.options[users.value].text);
                // Picking an entry by setting the dropdown's value must change the current user.
                users.value = 0;
                Assert.Equal("Ada Lovelace", PlayerData.UserName);
                Assert.Empty(run.Errors);
            }
        }

        /// <summary>
        /// Four window buttons are checked from the title window and two from settings, each
        /// expected to push its scene.
        /// </summary>
        [Theory]
        [InlineData(true, "manageButton", "ManageEditorScene")]
        [InlineData(true, "viewReportsButton", "ViewReportsScene")]
        [InlineData(true, "newBatteryButton", "BatteryEditorScene")]
        [InlineData(true, "newAssessmentButton", "AssessmentEditorScene")]
        [InlineData(false, "manageButton", "ManageEditorScene")]
        [InlineData(false, "viewReportsButton", "ViewReportsScene")]
        public void WindowButton_PushesItsWindow_AndPopReturnsToTheWindowUnder(bool fromTitle, string button, string scene)
        {
            using (ProgramRun run = new ProgramRun())
            {
                SettingsInnerPanel settings = run.Find<SettingsInnerPanel>();
                // When fromTitle is false, title stays null and the button is pressed on settings,
                // with settings as the window underneath.
                TitleScreenUI title = fromTitle ? OpenTitle(run) : null;
                string under = fromTitle ? "TitleScene" : "SettingsMenuScene";
                // The cast to object gives both branches of the conditional one type.
                Ui.Press(fromTitle ? (object)title : settings, button);
                run.Frames(30);

                Assert.True(Ui.Shown(scene));
                Assert.False(Ui.Shown(under));

                run.Menu.PopWindowState();
                run.Frames(30);

                Assert.False(Ui.Loaded(scene));
                Assert.True(Ui.Shown(under));
                Assert.True(Ui.Loaded("SettingsMenuScene"));
                // The window underneath must be the very instance found before the push, not a
                // reloaded copy.
                Assert.Same(fromTitle ? (object)title : settings, fromTitle ? (object)run.Find<TitleScreenUI>() : run.Find<SettingsInnerPanel>());
                Assert.Empty(run.Errors);
            }
        }

        [Fact]
        public void SetWindowState_WithoutPush_UnloadsThePreviousWindow_AndLeavesNothingToPop()
        {
            using (ProgramRun run = new ProgramRun())
            {
                // Setting a state without pushing replaces settings, so it is unloaded, and the
                // later pop leaves the title window in place.
                run.Menu.SetWindowState(MenuManager.WindowState.Title);
                run.Frames(30);
                Assert.False(Ui.Loaded("SettingsMenuScene"));
                Assert.True(Ui.Shown("TitleScene"));

                run.Menu.PopWindowState();
                run.Frames(30);
                Assert.True(Ui.Shown("TitleScene"));
                Assert.False(Ui.Loaded("SettingsMenuScene"));
                Assert.Empty(run.Errors);
            }
        }

        [Fact]
        public void SettingTheShownWindowAgain_RefocusesItInPlace()
        {
            using (ProgramRun run = new ProgramRun())
            {
                SettingsInnerPanel settings = run.Find<SettingsInnerPanel>();
                CalibrationPanel calibration = ProgramRun.Field<CalibrationPanel>(settings, "calibrationPanel");
                // Starting a calibration tone gives the refocus something to reset: the player
                // must be playing before and stopped after.
                Ui.Press(settings, "calibrateButton");
                Ui.Press(calibration, "nextToneButton");
                run.Frames(5);
                Assert.True(ProgramRun.Field<RALNOFENClipPlayer>(calibration, "clipPlayer").IsPlaying);

                // Setting the already shown Settings state keeps the same panel, hides
                // calibration, shows the settings frame and stops the tone.
                run.Menu.SetWindowState(MenuManager.WindowState.Settings);
                run.Frames(30);

                Assert.Same(settings, run.Find<SettingsInnerPanel>());
                Assert.True(Ui.Shown("SettingsMenuScene"));
                Assert.False(calibration.gameObject.activeSelf);
                Assert.True(ProgramRun.Field<UnityEngine.GameObject>(settings, "settingsFrame").activeSelf);
                Assert.False(ProgramRun.Field<RALNOFENClipPlayer>(calibration, "clipPlayer").IsPlaying);
                Assert.Empty(run.Errors);
            }
        }

        // The copy panel holds the old window's picture while it slides away, then hides; a cancelled switch has none.
        [Theory]
        [InlineData(ShowPanelMode.PUSH, true)]
        [InlineData(ShowPanelMode.CANCEL, false)]
        public void CopyPanel_CoversOnlyTheSwitch(ShowPanelMode mode, bool covered)
        {
            using (ProgramRun run = new ProgramRun())
            {
                CopyPanel copy = ProgramRun.Field<CopyPanel>(run.Menu, "copyPanel");
                Assert.False(copy.gameObject.activeSelf);

                // Checked before any frame runs: PUSH shows the copy panel holding a snapshot,
                // while CANCEL shows none.
                run.Menu.SetWindowState(MenuManager.WindowState.Title, mode);
                Assert.Equal(covered, copy.gameObject.activeSelf);
                Assert.Equal(covered, copy.Snapshot != null);

                run.Frames(30);
                Assert.False(copy.gameObject.activeSelf);
                Assert.True(Ui.Shown("TitleScene"));
                // After the frames the title panel sits at local zero, so its slide has ended.
                Assert.Equal(UnityEngine.Vector3.zero, run.Find<TitleScreenUI>().RectTransform.localPosition);
                Assert.Empty(run.Errors);
            }
        }
    }
}
