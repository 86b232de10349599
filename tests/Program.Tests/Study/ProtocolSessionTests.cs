/*
 * Drives the program through ProgramRun as a user would, clicking buttons by field name and
 * waiting with Until for panels that show given text. Each test first writes a protocol set to the
 * data folder and, where needed, adds a battery, and only then clicks the title window's session
 * button. It then checks ProtocolManager's static session state, the lockout release time, the
 * session log lines and the errors the run collected. Restart tests open a second ProgramRun over
 * the first run's DataFolder, so the second run starts from what the first left on disk.
 */
using System;
using System.IO;
using System.Linq;
using LightJson;
using RALNOFEN.IO;
using RALNOFEN.Study;
using Serialization;
using Stimuli;
using Study;
using UnityEngine.UI;
using Xunit;
using static Program.Tests.ProgramRun;

namespace Program.Tests.Study
{
    public class ProtocolSessionTests
    {
        /// <summary>
        /// AddStudyBattery, the battery elements and the dropdown lookup all use this name, so they
        /// must stay equal for the battery to be found.
        /// </summary>
        private const string BatteryName = "Study Battery";

        // Settings window -> Continue -> title window, as the user goes
        private static TitleScreenUI OpenTitle(ProgramRun run)
        {
            Click(run.Find<SettingsInnerPanel>(), "continueButton");
            // Fails the test if the title window never appears before Until gives up.
            Assert.True(run.Until(() => run.Find<TitleScreenUI>() != null));
            run.Frames(30);
            return run.Find<TitleScreenUI>();
        }

        // The user's protocol set (Protocols/Default.json, protocol "1"), its sessions made of the elements' own JSON form
        private static void WriteProtocol(params SessionElement[][] sessions)
        {
            JsonArray sessionArray = new JsonArray();
            foreach (SessionElement[] session in sessions)
            {
                // Each session becomes an inner array of its elements' JSON objects, so the outer
                // array holds one array per session.
                sessionArray.Add(new JsonArray(session.Select(e => (JsonValue)e.ToJSONObject()).ToArray()));
            }
            WriteProtocol(sessionArray);
        }

        /// <summary>
        /// Takes raw JSON so tests can write elements that have no SessionElement form, such as an
        /// unknown type or a hand-built scripted end.
        /// </summary>
        private static void WriteProtocol(JsonArray sessions)
        {
            JsonObject set = new JsonObject
            {
                { "Version", 1 },
                { "Protocols", new JsonObject { { "1", new JsonObject { { "Name", "Study" }, { "Sessions", sessions } } } } }
            };
            // Overwrites Default.json on each call, so only the last protocol written is the one
            // the program can read.
            File.WriteAllText(DataManagement.PathForDataFile("Protocols", "Default.json"), set.ToString());
        }

        private static void AddStudyBattery()
        {
            // The single instructions stage titled "Welcome" is what the tests wait for to know
            // the battery has started.
            BatterySerialization.AddBattery(new BatteryInfo(BatteryName, new InstructionsStageInfo("Welcome", "Read this first.")), true);
        }

        // "ElementType|Element" of each line of the session logs written under the data folder
        private static string[] SessionLog(ProgramRun run)
        {
            // Ordering by creation time puts a restarted run's log after the first run's. Skip(1)
            // drops each file's first line, and only the first two pipe fields are kept, so a line
            // starting "3|2|" becomes "3|2".
            return Directory.GetFiles(run.DataFolder, "*SessionLog*.log", SearchOption.AllDirectories)
                .OrderBy(File.GetCreationTimeUtc)
                .SelectMany(f => File.ReadAllLines(f).Skip(1))
                .Select(l => string.Join("|", l.Split('|').Take(2)))
                .ToArray();
        }

        private static bool Showing<T>(ProgramRun run, string textField, string text) where T : UnityEngine.Object
        {
            T panel = run.Find<T>();
            // Returns false while the panel is absent, so Until keeps polling instead of failing
            // on a null panel.
            return panel != null && Field<Text>(panel, textField).text == text;
        }

        [Fact]
        public void SessionRunsBatteryMessageScriptAndEndInOrderFromTheTitleWindow()
        {
            using var run = new ProgramRun();
            AddStudyBattery();
            WriteProtocol(new SessionElement[]
            {
                new BatterySessionElement(BatteryName),
                new MessageSessionElement("Rest a moment", "Go", true, timeLimit: 2),
                new ScriptSessionElement("void Run()\n{\n}"),
                new EndSessionElement("See you tomorrow", 60)
            });

            Click(OpenTitle(run), "sessionButton");

            // The battery element runs its battery through BatteryManager: its instructions stage shows
            Assert.True(run.Until(() => Showing<InstructionsPanelUI>(run, "titleText", "Welcome")));
            // The battery element is element 0, so the session is already counted as in progress
            // while its first stage shows.
            Assert.True(ProtocolManager.SessionInProgress);
            Assert.Equal(0, ProtocolManager.ElementNumber);
            Click(run.Find<InstructionsPanelUI>(), "continueButton");

            // The message element shows as a break that ends by itself after its time limit
            Assert.True(run.Until(() => Showing<BreakPanelUI>(run, "breakText", "Rest a moment")));
            Assert.Equal(1, ProtocolManager.ElementNumber);

            // Then the script runs and the end element locks the session down
            Assert.True(run.Until(() => Showing<InstructionsPanelUI>(run, "titleText", "Session Completed")));
            Assert.False(ProtocolManager.SessionInProgress);
            // Finishing the end element moves SessionNumber from 0 to 1 and resets ElementNumber
            // to 0.
            Assert.Equal(1, ProtocolManager.SessionNumber);
            Assert.Equal(0, ProtocolManager.ElementNumber);
            // The end element asked for 60 minutes, and the 59 to 60 range allows for time passed
            // since the lockout was set.
            Assert.InRange((RALNOFENScience.LockoutRelease - DateTime.Now).TotalMinutes, 59, 60);
            // Each entry pairs a type number with an element index. The battery logs "0|0" twice,
            // then the message is "1|1", the script "2|2" and the end "3|3".
            Assert.Equal(new[] { "0|0", "0|0", "1|1", "2|2", "3|3" }, SessionLog(run));
            Assert.Empty(run.Errors);
        }

        [Fact]
        public void SessionResumesAtTheElementItStoodAtAfterARestart()
        {
            using var first = new ProgramRun();
            AddStudyBattery();
            WriteProtocol(new SessionElement[]
            {
                new BatterySessionElement(BatteryName),
                new MessageSessionElement("Rest a moment", "Go", true, timeLimit: 2),
                new EndSessionElement("Done")
            });
            Click(OpenTitle(first), "sessionButton");
            Assert.True(first.Until(() => Showing<InstructionsPanelUI>(first, "titleText", "Welcome")));
            Click(first.Find<InstructionsPanelUI>(), "continueButton");
            Assert.True(first.Until(() => Showing<BreakPanelUI>(first, "breakText", "Rest a moment")));

            // The program stops during the message element and starts again over the same data
            using var second = new ProgramRun(dataFolder: first.DataFolder);
            // Right after start-up the loaded state already shows the session paused at the
            // message element, index 1.
            Assert.True(ProtocolManager.SessionInProgress);
            Assert.Equal(1, ProtocolManager.ElementNumber);

            Click(OpenTitle(second), "sessionButton");

            Assert.True(second.Until(() => Showing<BreakPanelUI>(second, "breakText", "Rest a moment")));
            Assert.True(second.Until(() => Showing<InstructionsPanelUI>(second, "titleText", "Session Completed")));
            Assert.Equal(1, ProtocolManager.SessionNumber);
            // The battery ran once; the message element ran again where the session stood, then the end element
            Assert.Equal(new[] { "0|0", "0|0", "1|1", "1|1", "3|2" }, SessionLog(second));
            Assert.Empty(first.Errors);
        }

        // The next session opens only while the protocol has one left and the last session's lockout is over
        [Theory]
        [InlineData(2, 0, true)]
        [InlineData(2, 30, false)]
        [InlineData(1, 0, false)]
        public void NextSessionOpensAfterTheLockoutWhileSessionsRemain(int sessions, int lockoutMinutes, bool opens)
        {
            using var first = new ProgramRun();
            // The first session holds only an end element with the given lockout. Any later
            // session is a message followed by an end.
            SessionElement[][] protocol = new SessionElement[sessions][];
            protocol[0] = new SessionElement[] { new EndSessionElement("First done", lockoutMinutes) };
            for (int i = 1; i < sessions; i++)
            {
                // With sessions equal to 1 this loop adds nothing, so the case (1, 0) keeps the
                // button closed even though no lockout is set.
                protocol[i] = new SessionElement[] { new MessageSessionElement("Second session", "Go", false, timeLimit: 2), new EndSessionElement("Second done") };
            }
            WriteProtocol(protocol);
            Click(OpenTitle(first), "sessionButton");
            Assert.True(first.Until(() => Showing<InstructionsPanelUI>(first, "titleText", "Session Completed")));

            using var second = new ProgramRun(dataFolder: first.DataFolder);
            TitleScreenUI title = OpenTitle(second);

            // The case (2, 30) still has 29 to 30 minutes of lockout left at restart, so the
            // button stays disabled.
            Assert.Equal(opens, Field<Button>(title, "sessionButton").interactable);
            if (opens)
            {
                Click(title, "sessionButton");
                Assert.True(second.Until(() => Showing<BreakPanelUI>(second, "breakText", "Second session")));
                // SessionNumber 1 here is the second session, counting from 0.
                Assert.Equal(1, ProtocolManager.SessionNumber);
            }
        }

        // A message element shows as a break whose skip button is offered unless the element prevents skipping
        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void MessageElementOffersSkipUnlessPrevented(bool preventSkip, bool skipOffered)
        {
            using var run = new ProgramRun();
            // Only preventSkip changes between cases. The time limit of 2 is the same in both.
            WriteProtocol(new SessionElement[] { new MessageSessionElement("Wait here", "Go", false, preventSkip, 2), new EndSessionElement("Done") });

            Click(OpenTitle(run), "sessionButton");

            Assert.True(run.Until(() => Showing<BreakPanelUI>(run, "breakText", "Wait here")));
            // Skip availability is read from whether the skip button's GameObject is active.
            Assert.Equal(skipOffered, Field<Button>(run.Find<BreakPanelUI>(), "skipBreakButton").gameObject.activeSelf);
        }

        // EndScript's int Run() gives the lockout in minutes; when it fails, or fails to parse, the fallback lockout holds and the error is logged
        [Theory]
        [InlineData("int Run()\n{\n    return 30;\n}", 30, false)]
        [InlineData("int Run()\n{\n    int none = 0;\n    return 30 / none;\n}", 5, true)]
        [InlineData("int Run(\n{", 5, true)]
        public void ScriptedEndLocksOutForTheMinutesItsScriptReturns(string endScript, int expectedMinutes, bool error)
        {
            using var run = new ProgramRun();
            // A scripted end is written as raw JSON with a fallback lockout of 5 minutes.
            // Returning 30 gives 30 minutes, while the division by zero and the broken signature
            // both fall back to 5.
            WriteProtocol(new JsonArray { new JsonArray { new JsonObject
            {
                { "Type", SerializationManager.ToSerializationString(SessionElementType.ScriptedEnd) },
                { "Instructions", "Done" }, { "EndScript", endScript }, { "FallbackLockout", 5 }
            } } });

            Click(OpenTitle(run), "sessionButton");

            Assert.True(run.Until(() => Showing<InstructionsPanelUI>(run, "titleText", "Session Completed")));
            // The range runs from expectedMinutes minus 1 up to expectedMinutes, allowing for time
            // elapsed since the lockout was set.
            Assert.InRange((RALNOFENScience.LockoutRelease - DateTime.Now).TotalMinutes, expectedMinutes - 1, expectedMinutes);
            Assert.Equal(1, ProtocolManager.SessionNumber);
            Assert.False(ProtocolManager.SessionInProgress);
            // The "Run" failure message must appear in exactly the two failing cases and nowhere
            // else.
            Assert.Equal(error, run.Errors.Any(e => e.Contains("\"Run\" failed")));
        }

        [Fact]
        public void UnknownElementTypeIsReportedAndPassedOver()
        {
            using var run = new ProgramRun();
            // The first element's type is "Video", followed by a valid end element so the session
            // can still finish.
            WriteProtocol(new JsonArray(new JsonArray(
                new JsonObject { { "Type", "Video" } },
                new EndSessionElement("Done").ToJSONObject())));

            Click(OpenTitle(run), "sessionButton");

            Assert.True(run.Until(() => Showing<InstructionsPanelUI>(run, "titleText", "Session Completed")));
            // The unknown element is reported by its type name, and the session still completes
            // and counts as one session.
            Assert.Contains(run.Errors, e => e.Contains("\"Video\""));
            Assert.Equal(1, ProtocolManager.SessionNumber);
        }

        [Fact]
        public void BatteryRunOutsideASessionLeavesTheProtocolAlone()
        {
            using var run = new ProgramRun();
            AddStudyBattery();
            WriteProtocol(new SessionElement[] { new MessageSessionElement("Rest a moment", "Go", true, timeLimit: 2), new EndSessionElement("Done") });
            TitleScreenUI title = OpenTitle(run);
            // Selects the option whose text is the study battery's name. FindIndex returns -1 if
            // that option is missing.
            Field<Dropdown>(title, "batteryDropdown").value = Field<Dropdown>(title, "batteryDropdown").options.FindIndex(o => o.text == BatteryName);

            Click(title, "runBatteryButton");
            Assert.True(run.Until(() => Showing<InstructionsPanelUI>(run, "titleText", "Welcome")));
            Click(run.Find<InstructionsPanelUI>(), "continueButton");
            // 300 frames give the protocol's two-second message time to show if the battery run
            // had wrongly advanced the session.
            run.Frames(300);

            Assert.False(ProtocolManager.SessionInProgress);
            Assert.Null(run.Find<BreakPanelUI>());
            // SessionNumber stays 0 because no session was started or ended.
            Assert.Equal(0, ProtocolManager.SessionNumber);
        }
    }
}
