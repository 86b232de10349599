/*
 * Tests the settings window's Modules frame against a local TestServer. Each module button
 * downloads its module, after which the module's library must load audible audio. With the server
 * stopped, the frame must report an error and load nothing. The standard batteries button follows
 * the server's manifest version, and the word list is fetched through the program's download
 * cache. Web supplies clicking, waiting and RMS, and ProgramRun.Field reads private fields of the
 * UI objects. Every test disposes its server and run through using blocks.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using ACT;
using AVDAT;
using LightJson;
using RALNOFEN.IO;
using RALNOFEN.Parameters;
using RALNOFEN.UI.Dialogs;
using Serialization;
using Stimuli;
using Stimuli.DichoticSentences;
using Stimuli.DigitSequence;
using Stimuli.PreBuiltNoise;
using Stimuli.SpatialRelease;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Web
{
    public class ModulesTests
    {
        // The settings window's Modules frame, opened by its button.
        private static ModulesUI OpenModules(ProgramRun run)
        {
            Web.AnswerRecalibration();
            SettingsInnerPanel settings = run.Find<SettingsInnerPanel>();
            Web.Click(ProgramRun.Field<Button>(settings, "modulesButton"));
            // The frame is taken from the settings panel's modulesUI field rather than found in
            // the scene.
            return ProgramRun.Field<ModulesUI>(settings, "modulesUI");
        }

        private static Text Label(Button button) => button.GetComponentInChildren<Text>();

        // What the module's library renders or loads once it is downloaded (0 when it can't).
        private static double Loaded(string module)
        {
            // Keyed by the button's field name. Returns the RMS of a clip from the matching
            // library, or 0 when the library reports the module missing or the name is unknown.
            switch (module)
            {
                case "englishTalkerButton":
                    return SpatialReleaseLibrary.GetCRMAvailable(TalkerLanguage.English)
                        ? Web.Rms(SpatialReleaseLibrary.GetSRClip(new SpatialReleaseTrackInfo
                        {
                            callsign = Callsign.Baron, color = SelectionColor.Green, number = SelectionNumber._8, talker = Talker._7,
                            language = TalkerLanguage.English, enabled = true
                        }))
                        : 0;
                case "tenButton":
                    return Web.Rms(PreBuiltNoiseLibrary.GetContinuousRefClip(1.0, 1.0), 4096);
                case "dsiButton":
                    return Web.Rms(DichoticSentencesLibrary.GetSentenceTrack(5));
                case "digitsButton":
                    return DigitSequenceLibrary.GetDigitsAvailable() ? Web.Rms(DigitSequenceLibrary.GetDigitClip(9)) : 0;
                case "avdatButton":
                    return Web.Rms(AVDATLibrary.GetDigitTrack(0));
                case "actButton":
                    // The ACT case also checks an image width and a word-pair file name. It
                    // returns the smaller of two RMS values, so both clips must carry sound.
                    Assert.Equal(8, ACTLibrary.GetBostonImage(22).width);
                    Assert.Equal("8A-metal", ACTLibrary.GetWordPairTrack(7, 0).filename);
                    return System.Math.Min(Web.Rms(ACTLibrary.GetStoryTrack(1)), Web.Rms(ACTLibrary.GetWordPairTrack(7, 1).stream));
                default:
                    return 0;
            }
        }

        [Theory]
        [InlineData("englishTalkerButton")]
        [InlineData("tenButton")]
        [InlineData("dsiButton")]
        [InlineData("digitsButton")]
        [InlineData("actButton")]
        [InlineData("avdatButton")]
        public void ModuleButtonDownloadsTheModuleAndItsLibraryRendersIt(string module)
        {
            using (TestServer server = new TestServer())
            using (ProgramRun run = new ProgramRun())
            {
                ModulesUI modules = OpenModules(run);
                Button button = ProgramRun.Field<Button>(modules, module);
                // A module not yet downloaded shows "Download"; after a successful download the
                // label reads "Redownload".
                Assert.Equal("Download", Label(button).text);

                Web.Click(button);
                // The download is finished once the button is interactable again and no longer
                // reads "Downloading...".
                Assert.True(Web.Until(() => button.interactable && Label(button).text != "Downloading..."));

                Assert.Equal("Redownload", Label(button).text);
                Assert.False(ModalDialog.Instance.IsShowing);
                // Any loaded clip must have an RMS above 0.001 to count as rendered.
                Assert.True(Loaded(module) > 0.001);
            }
        }

        [Fact]
        public void ModuleDownloadWithTheServerDownReportsTheErrorAndLeavesNothing()
        {
            using (TestServer server = new TestServer())
            using (ProgramRun run = new ProgramRun())
            {
                ModulesUI modules = OpenModules(run);
                Button button = ProgramRun.Field<Button>(modules, "dsiButton");
                // The server is stopped before the click, so the download can only fail.
                server.Server.Stop();

                Web.Click(button);
                Assert.True(Web.Until(() => button.interactable && Label(button).text != "Downloading..."));

                // After the failure the label returns to "Download", an error dialog is shown and
                // the library reports the module unavailable.
                Assert.Equal("Download", Label(button).text);
                Assert.Equal("Download Error", ModalDialog.Instance.Title);
                Assert.False(DichoticSentencesLibrary.GetDichoticSentencesAvailable());
            }
        }

        // The standard batteries and assessments on the server, written as the program writes them.
        private static void PublishStandards(TestServer server)
        {
            JsonObject battery = new BatteryInfo("Standard Hearing").Serialize();
            // The serialized battery and assessment get Version fields of 6 and 4 before being
            // written to the server's resource folders.
            battery["Version"] = 6;
            JsonObject assessment = new AssessmentInfo { Name = "Standard Tone" }.Serialize();
            assessment["Version"] = 4;
            Directory.CreateDirectory(server.Server.ResourcesFolder("PART", "Battery"));
            Directory.CreateDirectory(server.Server.ResourcesFolder("PART", "Assessment"));
            File.WriteAllText(Path.Combine(server.Server.ResourcesFolder("PART", "Battery"), "Standard Hearing.json"), battery.ToString());
            File.WriteAllText(Path.Combine(server.Server.ResourcesFolder("PART", "Assessment"), "Standard Tone.json"), assessment.ToString());
        }

        [Fact]
        public void StandardBatteriesUpdateDownloadsEveryBatteryAndAssessmentOfTheManifest()
        {
            using (TestServer server = new TestServer())
            using (ProgramRun run = new ProgramRun())
            {
                PublishStandards(server);
                // A manifest three versions ahead makes the button offer "Update". After the
                // update, the local version must equal the manifest and the button must be
                // disabled.
                server.Server.ManifestVersion = SystemSettings.StandardDataVersion + 3;
                ModulesUI modules = OpenModules(run);
                Button update = ProgramRun.Field<Button>(modules, "standardBatteriesButton");
                Assert.True(Web.Until(() => Label(update).text == "Update"));

                Web.Click(update);
                Assert.True(Web.Until(() => Label(update).text == "Updated"));

                Assert.True(BatterySerialization.HasBattery("Standard Hearing"));
                Assert.True(AssessmentSerialization.HasAssessment("Standard Tone"));
                Assert.Equal(server.Server.ManifestVersion, SystemSettings.StandardDataVersion);
                Assert.False(update.interactable);
                Assert.Empty(run.Errors);
            }
        }

        [Theory]
        [InlineData(true, 0, "Updated")]
        [InlineData(false, 5, "Download Error")]
        public void StandardBatteriesButtonFollowsTheManifest(bool serverUp, int versionsAhead, string label)
        {
            using (TestServer server = new TestServer())
            using (ProgramRun run = new ProgramRun())
            {
                // A server that is up and not ahead shows "Updated". A stopped server shows
                // "Download Error" even with versions pending. The button is disabled either way.
                server.Server.ManifestVersion = SystemSettings.StandardDataVersion + versionsAhead;
                if (!serverUp)
                {
                    server.Server.Stop();
                }
                ModulesUI modules = OpenModules(run);
                Button update = ProgramRun.Field<Button>(modules, "standardBatteriesButton");

                Assert.True(Web.Until(() => Label(update).text == label));
                Assert.False(update.interactable);
            }
        }

        [Fact]
        public void AssessmentMissingOnTheServerComesBackAsNotFound()
        {
            using (TestServer server = new TestServer())
            using (ProgramRun run = new ProgramRun())
            {
                PublishStandards(server);
                int code = 0;
                bool succeeded = false;
                // Only "Standard Tone.json" is published. "Retired.json" is not, so the error
                // callback receives its code.
                AssessmentSerialization.DownloadAssessments(new[] { "Standard Tone.json", "Retired.json" }, () => succeeded = true, (c, message) => code = c);

                Assert.True(Web.Until(() => code != 0 || succeeded));
                Assert.Equal(404, code);
                // Even the assessment that exists is not kept: a failed batch leaves
                // StandardAssessments empty.
                Assert.Empty(DataManagement.GetDataFiles("StandardAssessments"));
            }
        }

        [Fact]
        public void WordListWordsAreFetchedFromTheirAddressThroughTheServerSetting()
        {
            using (TestServer server = new TestServer())
            using (ProgramRun run = new ProgramRun())
            {
                global::ACT.WordList.WordListMultipleChoiceStageInfo stage = new global::ACT.WordList.WordListMultipleChoiceStageInfo();
                // The stage is created directly, and InitializeProperties is called before
                // WordsJsonURL is read.
                stage.InitializeProperties();
                string url = stage.WordsJsonURL;
                byte[] data = null;
                string error = null;
                // The download cache is taken from the menu's private field, and the callbacks set
                // data or error.
                ProgramRun.Field<DownloadCache>(run.Menu, "downloadCache").GetURL(url, d => data = d, e => error = e);

                Assert.True(Web.Until(() => data != null || error != null));
                Assert.Null(error);
                // The response is UTF-8 JSON with a "words" array. The first word must have four
                // choices, and its correct answer must be one of them.
                JsonArray words = JsonValue.Parse(Encoding.UTF8.GetString(data))["words"].AsJsonArray;
                Assert.NotEmpty(words);
                Assert.Equal(4, words[0]["choices"].AsJsonArray.Count);
                Assert.Contains(words[0]["correct"], words[0]["choices"].AsJsonArray);
            }
        }
    }
}
