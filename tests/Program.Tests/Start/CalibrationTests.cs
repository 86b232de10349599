/*
 * Tests the calibration panels opened from the settings: the manual one, where the user types the
 * level measured for each ear's tone, and the pod calibration, which drives the pod and a sound
 * level meter served on a loopback address. Each test starts a ProgramRun and opens a panel
 * through the settings buttons. It presses buttons and types into fields through Ui, and reads
 * private fields through ProgramRun.Field to check texts, button states and what the clip player
 * streams. Loudness is checked by rendering stimuli and taking channel RMS, and frequency by
 * counting sign changes over one second. The pod tests advance the engine in wall-clock time,
 * since the meter is read over seconds.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Integrations.SLM;
using RALNOFEN.Audio;
using Stimuli.CustomCalibration;
using Stimuli.Pod;
using StandIn.Server;
using Stimuli.Transforms;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Startup
{
    public class CalibrationTests
    {
        /// <summary>
        /// Returns the settings panel, its calibration panel and that panel's clip player, so a
        /// test checks the same objects the panel uses; only the calibrate button is pressed, so no
        /// tone plays yet.
        /// </summary>
        private static (SettingsInnerPanel, CalibrationPanel, RALNOFENClipPlayer) OpenCalibration(ProgramRun run)
        {
            SettingsInnerPanel settings = run.Find<SettingsInnerPanel>();
            CalibrationPanel calibration = ProgramRun.Field<CalibrationPanel>(settings, "calibrationPanel");
            Ui.Press(settings, "calibrateButton");
            return (settings, calibration, ProgramRun.Field<RALNOFENClipPlayer>(calibration, "clipPlayer"));
        }

        // The program's calibration check stimulus: a 1 kHz tone at a level in dB SPL, in one ear.
        private static double RenderedRms(AudioChannel ear, double levelSPL)
        {
            // The empty transform list keeps the rendered sound free of any processing but the
            // level the stimulus asks for, so its RMS shows only the calibration scaling.
            VerificationStimulus stimulus = new VerificationStimulus
            {
                StimulusLevel = levelSPL,
                PresentationChannel = ear,
                CalibrationSound = Calibration.Tone.OneK,
                ApplyToTargetInterval = true,
                TransformCollection = new TransformCollection { Transforms = new List<TransformBase>() }
            };
            // The per-channel RMS array is indexed by the ear's enum value; the tests read index 0
            // as left and 1 as right.
            return Ui.ChannelRms(stimulus.ConstructSound().BuildStream(true, 0))[(int)ear];
        }

        /// <summary>
        /// Counts sign changes on the first channel over one second; a sine crosses zero twice per
        /// cycle, so a 1 kHz tone gives about 2000 and a 4 kHz tone about 8000.
        /// </summary>
        private static int LeftCrossingsPerSecond(IBGCStream stream)
        {
            // One second of interleaved frames: SamplingRate frames of Channels samples each.
            float[] data = new float[(int)stream.SamplingRate * stream.Channels];
            stream.Read(data, 0, data.Length);
            int crossings = 0;
            // Starts at the second frame and steps a whole frame each time, so each first-channel
            // sample is compared only with the previous first-channel sample.
            for (int i = stream.Channels; i < data.Length; i += stream.Channels)
            {
                // Zero counts as positive, so a sample exactly at zero changes sides only when the
                // other one is negative.
                if ((data[i] >= 0) != (data[i - stream.Channels] >= 0))
                {
                    crossings++;
                }
            }
            return crossings;
        }

        [Fact]
        public void CalibrationRun_FromSettings_StoresTheMeasuredLevels_WhichSetTheLevelOfStimuli()
        {
            using (ProgramRun run = new ProgramRun())
            {
                // Rendered before any calibration run, this is the baseline for the ratio checked
                // at the end.
                double leftBefore = RenderedRms(AudioChannel.Left, 70);
                (SettingsInnerPanel settings, CalibrationPanel calibration, RALNOFENClipPlayer player) = OpenCalibration(run);
                InputField measured = ProgramRun.Field<InputField>(calibration, "measuredLevelInputField");
                Assert.True(calibration.gameObject.activeInHierarchy);
                Assert.False(ProgramRun.Field<GameObject>(settings, "settingsFrame").activeSelf);
                // The measured level can only be typed once a tone has begun.
                Assert.False(measured.interactable);

                // Begin: the left ear's tone, at the reference RMS, starting from the stored level
                Ui.Press(calibration, "nextToneButton");
                run.Frames(5);
                Assert.True(player.IsPlaying);
                Assert.Equal("Left", ProgramRun.Field<Text>(calibration, "calibrationChannelText").text);
                // The field starts from the level already stored for the ear.
                Assert.Equal("90", measured.text);
                double[] tone = Ui.ChannelRms(player.Stream);
                // The left tone comes out at the reference RMS to four places, and the right
                // channel is silent.
                Assert.Equal(Calibration.ReferenceRMS, tone[0], 4);
                Assert.Equal(0.0, tone[1], 6);

                // Entering 95 and pressing next stores nothing yet; it moves on to the right ear,
                // and the button reads Finish because that ear is the last.
                Ui.Enter(measured, "95");
                Ui.Press(calibration, "nextToneButton");
                run.Frames(5);
                Assert.Equal("Right", ProgramRun.Field<Text>(calibration, "calibrationChannelText").text);
                Assert.Equal("Finish", ProgramRun.Field<Text>(calibration, "nextToneText").text);
                tone = Ui.ChannelRms(player.Stream);
                Assert.Equal(0.0, tone[0], 6);
                Assert.Equal(Calibration.ReferenceRMS, tone[1], 4);

                Ui.Enter(measured, "85");
                Ui.Press(calibration, "nextToneButton");
                run.Frames(5);

                // The Finish press stops the tone, hides the panel, shows the settings frame and
                // only now stores both entered levels.
                Assert.False(player.IsPlaying);
                Assert.False(calibration.gameObject.activeSelf);
                Assert.True(ProgramRun.Field<GameObject>(settings, "settingsFrame").activeSelf);
                Assert.Equal(95.0, Calibration.GetLevel(AudioChannel.Left));
                Assert.Equal(85.0, Calibration.GetLevel(AudioChannel.Right));

                // A stimulus asked for at the measured level plays as loud as the tone that was measured
                Assert.Equal(Calibration.ReferenceRMS, RenderedRms(AudioChannel.Left, 95), 4);
                // A stimulus asked for at the measured level comes out at the reference RMS, in
                // each ear.
                Assert.Equal(Calibration.ReferenceRMS, RenderedRms(AudioChannel.Right, 85), 4);
                // Worked: the left level went from the shown 90 to 95, so a 70 dB stimulus now
                // plays 5 dB quieter, a ratio of 10^(-5/20) ≈ 0.562.
                Assert.Equal(Math.Pow(10, -5 / 20.0), RenderedRms(AudioChannel.Left, 70) / leftBefore, 3);
                Assert.Empty(run.Errors);
            }
        }

        /// <summary>
        /// Both ways out of the run are checked: the panel's cancel button and the settings frame's
        /// close button.
        /// </summary>
        [Theory]
        [InlineData(false, "cancelCalibrationButton")]
        [InlineData(true, "closeFrameButton")]
        public void LeavingTheRun_StopsTheTone_AndStoresNothing(bool onSettings, string button)
        {
            using (ProgramRun run = new ProgramRun())
            {
                (SettingsInnerPanel settings, CalibrationPanel calibration, RALNOFENClipPlayer player) = OpenCalibration(run);
                Ui.Press(calibration, "nextToneButton");
                // A left level is entered and the right tone begun, so a value is pending when the
                // run is left.
                Ui.Enter(ProgramRun.Field<InputField>(calibration, "measuredLevelInputField"), "70");
                Ui.Press(calibration, "nextToneButton");
                run.Frames(5);

                Ui.Press(onSettings ? (object)settings : calibration, button);
                run.Frames(5);

                Assert.False(player.IsPlaying);
                Assert.False(calibration.gameObject.activeSelf);
                Assert.True(ProgramRun.Field<GameObject>(settings, "settingsFrame").activeSelf);
                // After leaving, the settings frame's close button is hidden.
                Assert.False(ProgramRun.Field<Button>(settings, "closeFrameButton").gameObject.activeSelf);
                // Both ears stay at the default, so the 70 entered before leaving was never
                // stored.
                Assert.Equal(Calibration.DefaultLevel, Calibration.GetLevel(AudioChannel.Left));
                Assert.Equal(Calibration.DefaultLevel, Calibration.GetLevel(AudioChannel.Right));
            }
        }

        [Fact]
        public void MeasuredLevel_ThatIsNoNumber_DisablesNext()
        {
            using (ProgramRun run = new ProgramRun())
            {
                (_, CalibrationPanel calibration, _) = OpenCalibration(run);
                Button next = ProgramRun.Field<Button>(calibration, "nextToneButton");
                InputField measured = ProgramRun.Field<InputField>(calibration, "measuredLevelInputField");
                // The first press starts the left tone, so the field takes input.
                Ui.Press(next);

                Ui.Enter(measured, "loud");
                Assert.False(next.interactable);
                // A decimal value counts as a number and enables next again.
                Ui.Enter(measured, "88.5");
                Assert.True(next.interactable);
            }
        }

        [Fact]
        public void PlayButton_StopsAndRestartsTheTone()
        {
            using (ProgramRun run = new ProgramRun())
            {
                (_, CalibrationPanel calibration, RALNOFENClipPlayer player) = OpenCalibration(run);
                Text label = ProgramRun.Field<Button>(calibration, "playToneButton").GetComponentInChildren<Text>();
                // The play button stays off until a tone has begun, and reads Stop straight after
                // next, without waiting frames.
                Assert.False(ProgramRun.Field<Button>(calibration, "playToneButton").interactable);
                Ui.Press(calibration, "nextToneButton");
                Assert.Equal("Stop", label.text);

                Ui.Press(calibration, "playToneButton");
                run.Frames(5);
                Assert.False(player.IsPlaying);
                Assert.Equal("Play", label.text);

                Ui.Press(calibration, "playToneButton");
                run.Frames(5);
                Assert.True(player.IsPlaying);
                Assert.Equal("Stop", label.text);
            }
        }

        [Fact]
        public void ToneChoice_ChangesThePlayingTone_AndReopeningStartsAgainAt1kHz()
        {
            using (ProgramRun run = new ProgramRun())
            {
                (SettingsInnerPanel settings, CalibrationPanel calibration, RALNOFENClipPlayer player) = OpenCalibration(run);
                Ui.Press(calibration, "nextToneButton");
                // The range allows five cycles either way around 1 kHz.
                Assert.InRange(LeftCrossingsPerSecond(player.Stream), 1990, 2010);

                // Casts the enum to a dropdown index, so the options follow the enum's order; the
                // tone changes while it keeps playing.
                ProgramRun.Field<Dropdown>(calibration, "stimDropdown").value = (int)Calibration.Tone.Fourk;
                Assert.True(player.IsPlaying);
                Assert.InRange(LeftCrossingsPerSecond(player.Stream), 7990, 8010);

                // Closing and reopening the panel puts the tone back to 1 kHz.
                Ui.Press(settings, "closeFrameButton");
                Ui.Press(settings, "calibrateButton");
                Ui.Press(calibration, "nextToneButton");
                Assert.InRange(LeftCrossingsPerSecond(player.Stream), 1990, 2010);
            }
        }

        // The pod calibration's devices: the pod (PodManager) and a stand-in sound level meter on port 80 of a loopback
        // address of its own, typed into the panel as a user would.
        private static string MeterAddress()
        {
            System.Random random = new System.Random();
            return $"127.{random.Next(1, 255)}.{random.Next(0, 256)}.{random.Next(1, 255)}";
        }

        // Frames as the engine runs them, each as long as it took: the meter is read over seconds of real time.
        private static bool RealTimeUntil(Func<bool> done, double seconds)
        {
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            double last = 0;
            while (!done())
            {
                // The condition is checked before each tick, so an already true condition returns
                // at once without advancing the engine.
                if (clock.Elapsed.TotalSeconds > seconds)
                {
                    return false;
                }
                // Each tick passes the real time since the previous one, so engine time keeps up
                // with wall time across the meter's readings.
                Thread.Sleep(2);
                double now = clock.Elapsed.TotalSeconds;
                EngineHost.Tick((float)(now - last));
                last = now;
            }
            return true;
        }

        // Opens the pod calibration from the settings, begins, and connects the pod on the port chosen.
        private static PodCalibrationPanel ConnectPod(ProgramRun run, string port)
        {
            SettingsInnerPanel settings = run.Find<SettingsInnerPanel>();
            PodCalibrationPanel pod = ProgramRun.Field<PodCalibrationPanel>(settings, "podCalibrationPanel");
            Ui.Press(settings, "podCalibrateButton");
            // Lets the panel settle before it is driven on.
            run.Frames(2);
            Ui.Press(pod, "continueButton");
            run.Frames(2);
            Assert.Equal("Connect Pod", ProgramRun.Field<Text>(pod, "instructionsText").text);
            Dropdown ports = ProgramRun.Field<Dropdown>(pod, "comPortDropdown");
            Assert.True(ports.gameObject.activeInHierarchy);
            // Chooses the port by its shown text, not by its index.
            ports.value = ports.options.FindIndex(o => o.text == port);
            Ui.Press(pod, "continueButton");
            run.Frames(2);
            return pod;
        }

        private static void ConnectMeter(PodCalibrationPanel pod, string address, string password, int channel = 0)
        {
            // The channel is a dropdown index: index 1 appears at the meter as Channel2.
            ProgramRun.Field<Dropdown>(pod, "slmChannelDropdown").value = channel;
            Ui.Enter(ProgramRun.Field<InputField>(pod, "ipInputField"), address);
            Ui.Enter(ProgramRun.Field<InputField>(pod, "userNameInputField"), "admin");
            Ui.Enter(ProgramRun.Field<InputField>(pod, "passwordInputField"), password);
            Ui.Press(pod, "continueButton");
        }

        // Leaves the pod calibration and opens it again: what was under way has stopped, and the panel is at its start.
        private static void LeaveAndReopen(ProgramRun run, PodCalibrationPanel pod, RALNOFENClipPlayer player)
        {
            Ui.Press(pod, "cancelCalibrationButton");
            // The condition is never true, so this simply runs half a second of real-time frames.
            RealTimeUntil(() => false, 0.5);
            Ui.Press(run.Find<SettingsInnerPanel>(), "podCalibrateButton");
            // Longer than a reading of the meter
            RealTimeUntil(() => player.IsPlaying || run.Errors.Count > 0, 6);
            // Reopening starts nothing: no tone plays and the panel shows its opening prompt.
            Assert.False(player.IsPlaying);
            Assert.Equal("Press \"Begin\" to initiate calibration", ProgramRun.Field<Text>(pod, "instructionsText").text);
            Assert.True(run.Errors.Count == 0, string.Join("\n----\n", run.Errors));
        }

        [Fact]
        public void PodCalibration_ReadsTheFirstTonesNoiseFloorAndCeiling_AndLeftMidMeasurementStartsClean()
        {
            string address = MeterAddress();
            List<string> logs = new List<string>();
            // Collects every Unity log message, the meter readings and skip reports among them,
            // for the checks below.
            Application.LogCallback log = (message, trace, type) => logs.Add(message);
            using (LevelMeter meter = new LevelMeter(address, "admin", "secret") { Sensitivity = 49 })
            using (ProgramRun run = new ProgramRun())
            {
                meter.Start();
                // The handler is removed in finally, so messages from later runs are not
                // collected.
                Application.logMessageReceived += log;
                try
                {
                    PodCalibrationPanel pod = ConnectPod(run, PodManager.PodPort);
                    Text instructions = ProgramRun.Field<Text>(pod, "instructionsText");
                    Assert.Equal("Connect SLM and enter IP Address", instructions.text);
                    Assert.True(PodManager.Initialized);
                    Assert.True(PodManager.PodInUse);
                    // Connecting the pod also stores its port in the global player data.
                    Assert.Equal(PodManager.PodPort, RALNOFEN.Users.PlayerData.GlobalData.GetString("PodPort", ""));

                    ConnectMeter(pod, address, "secret", channel: 1);
                    Assert.True(RealTimeUntil(() => instructions.text == "Prepare Left (Black) headphone", 5), instructions.text);
                    Assert.Equal("Channel2", meter.Setup["ChannelUsed"]);
                    Assert.Equal("ThirdOctaves", meter.Setup["CPBBandwidth"]);
                    Assert.Equal("Left", ProgramRun.Field<Text>(pod, "calibrationChannelText").text);

                    // The first measurement: 250 Hz at 110 dB HL; the noise floor read in silence (the room's noise), the
                    // ceiling with the tone playing at RMS sqrt(5)/2 (the sensitivity plus 0.97 dB); the tone is out of
                    // that range, so the program skips it, and goes on to measure the levels in range.
                    Ui.Press(pod, "continueButton");
                    RALNOFENClipPlayer player = ProgramRun.Field<RALNOFEN.Audio.Audiometry.PodAwareClipPlayer>(pod, "clipPlayer");
                    Assert.True(RealTimeUntil(() => player.IsPlaying, 10), instructions.text);
                    Assert.Equal("Measuring 250Hz, 110 dB", instructions.text);
                    Assert.True(RealTimeUntil(() => logs.Exists(l => l.StartsWith("Skipping Left Tone")), 10), string.Join("\n", logs) + "\n" + string.Join("\n", run.Errors));
                    // The meter reads 30 dB in silence, and that is the floor given in the skip
                    // message.
                    Assert.Contains("SLM: Tone 250 Hz: 30 dB", logs);
                    string skipped = logs.Find(l => l.StartsWith("Skipping"));
                    Assert.StartsWith("Skipping Left Tone 250Hz, 110 db HL: Out Of Range (30, ", skipped);
                    // The ceiling is the third comma-separated part of the message with ')'
                    // trimmed; worked: 49 + 20·log10(1.118) ≈ 49.97.
                    Assert.Equal(49 + 20 * Math.Log10(Math.Sqrt(5) / 2), double.Parse(skipped.Split(", ")[2].TrimEnd(')')), 0.1);
                    // After the skip the player plays again, at the next level in range.
                    Assert.True(RealTimeUntil(() => player.IsPlaying, 2), instructions.text);
                    LeaveAndReopen(run, pod, player);

                    // Left while the first measurement reads the noise floor
                    Ui.Press(pod, "continueButton");
                    // These two presses go past the start and the port step, as ConnectPod does,
                    // but without choosing a port.
                    run.Frames(2);
                    Ui.Press(pod, "continueButton");
                    run.Frames(2);
                    ConnectMeter(pod, address, "secret");
                    Assert.True(RealTimeUntil(() => instructions.text == "Prepare Left (Black) headphone", 5), instructions.text);
                    Ui.Press(pod, "continueButton");
                    // The run is left as soon as the measuring text shows, during its silent
                    // reading.
                    Assert.True(RealTimeUntil(() => instructions.text == "Measuring 250Hz, 110 dB", 5), instructions.text);
                    LeaveAndReopen(run, pod, player);
                }
                finally
                {
                    Application.logMessageReceived -= log;
                }
            }
        }

        // Each device that doesn't answer stops the run there, shown and logged, and Continue goes back to the start.
        [Theory]
        [InlineData("/dev/ttyS0", "secret", "Failed to connect to Pod")]
        [InlineData(PodManager.PodPort, "wrong", "Failed to connect to SLM")]
        public void PodCalibration_DeviceThatDoesNotAnswer_ReportsTheConnectionError_AndStartsOver(string port, string password, string error)
        {
            string address = MeterAddress();
            using (LevelMeter meter = new LevelMeter(address, "admin", "secret"))
            using (ProgramRun run = new ProgramRun())
            {
                meter.Start();
                PodCalibrationPanel pod = ConnectPod(run, port);
                Text instructions = ProgramRun.Field<Text>(pod, "instructionsText");
                // The meter is tried only once the pod has connected; with the bad port the run
                // stops at the pod.
                if (PodManager.Initialized)
                {
                    ConnectMeter(pod, address, password);
                }
                Assert.True(RealTimeUntil(() => instructions.text.StartsWith("Calibration Error"), 5), instructions.text);
                Assert.Equal("Calibration Error: " + error, instructions.text);
                // After an error the continue button reads Finish.
                Assert.Equal("Finish", ProgramRun.Field<Text>(pod, "continueButtonText").text);
                Assert.Contains(run.Errors, e => e.StartsWith("Unexpected Calibration Error: " + error));
                Assert.False(PodManager.PodInUse);
                // Neither device is left set up: the pod is released and no channel was sent to
                // the meter.
                Assert.False(meter.Setup.ContainsKey("ChannelUsed"));

                Ui.Press(pod, "continueButton");
                run.Frames(2);
                Assert.Equal("Press \"Begin\" to initiate calibration", instructions.text);
            }
        }

        // The broadband level of what plays, as the meter reads it over a second: its sensitivity (for an output of RMS 1)
        // plus 20 log10 of the output's RMS.
        [Fact]
        public void SoundLevelMeter_ReadsTheBroadbandLevelOfWhatPlays()
        {
            string address = MeterAddress();
            using (LevelMeter meter = new LevelMeter(address, "admin", "secret") { Sensitivity = 57.3 })
            using (ProgramRun run = new ProgramRun(start: false))
            {
                meter.Start();
                // A sine of peak √2·0.1 has RMS 0.1, only in the right channel; 20·log10(0.1) =
                // −20 dB.
                new GameObject("Player").AddComponent<RALNOFENClipPlayer>().PlayStream(new SineWave(Math.Sqrt(2) * 0.1, 1000).SelectiveUpChannel(AudioChannel.Right));
                SoundLevelMeter slm = new SoundLevelMeter(address, "admin", "secret", false);
                Task<double> level = null;
                // Connect runs on the engine's next frame; a failed connection gives NaN, which
                // fails the check below.
                EngineHost.RunNextFrame(() => level = slm.Connect("Channel1", CancellationToken.None)
                    .ContinueWith(c => c.Result ? slm.GetBroadBandLevel(1, CancellationToken.None) : Task.FromResult(double.NaN)).Unwrap());
                Assert.True(RealTimeUntil(() => level != null && level.IsCompleted, 5));
                // Worked: 57.3 − 20 = 37.3 dB, to within 0.1.
                Assert.Equal(57.3 - 20, level.Result, 0.1);
            }
        }
    }
}
