using System;
using System.Collections.Generic;
using Integrations.SLM;
using RALNOFEN.Audio;
using Stimuli.CustomCalibration;
using Stimuli.Pod;
using Stimuli.Transforms;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Startup
{
    public class CalibrationTests
    {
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
            VerificationStimulus stimulus = new VerificationStimulus
            {
                StimulusLevel = levelSPL,
                PresentationChannel = ear,
                CalibrationSound = Calibration.Tone.OneK,
                ApplyToTargetInterval = true,
                TransformCollection = new TransformCollection { Transforms = new List<TransformBase>() }
            };
            return Ui.ChannelRms(stimulus.ConstructSound().BuildStream(true, 0))[(int)ear];
        }

        private static int LeftCrossingsPerSecond(IBGCStream stream)
        {
            float[] data = new float[(int)stream.SamplingRate * stream.Channels];
            stream.Read(data, 0, data.Length);
            int crossings = 0;
            for (int i = stream.Channels; i < data.Length; i += stream.Channels)
            {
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
                double leftBefore = RenderedRms(AudioChannel.Left, 70);
                (SettingsInnerPanel settings, CalibrationPanel calibration, RALNOFENClipPlayer player) = OpenCalibration(run);
                InputField measured = ProgramRun.Field<InputField>(calibration, "measuredLevelInputField");
                Assert.True(calibration.gameObject.activeInHierarchy);
                Assert.False(ProgramRun.Field<GameObject>(settings, "settingsFrame").activeSelf);
                Assert.False(measured.interactable);

                // Begin: the left ear's tone, at the reference RMS, starting from the stored level
                Ui.Press(calibration, "nextToneButton");
                run.Frames(5);
                Assert.True(player.IsPlaying);
                Assert.Equal("Left", ProgramRun.Field<Text>(calibration, "calibrationChannelText").text);
                Assert.Equal("90", measured.text);
                double[] tone = Ui.ChannelRms(player.Stream);
                Assert.Equal(Calibration.ReferenceRMS, tone[0], 4);
                Assert.Equal(0.0, tone[1], 6);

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

                Assert.False(player.IsPlaying);
                Assert.False(calibration.gameObject.activeSelf);
                Assert.True(ProgramRun.Field<GameObject>(settings, "settingsFrame").activeSelf);
                Assert.Equal(95.0, Calibration.GetLevel(AudioChannel.Left));
                Assert.Equal(85.0, Calibration.GetLevel(AudioChannel.Right));

                // A stimulus asked for at the measured level plays as loud as the tone that was measured
                Assert.Equal(Calibration.ReferenceRMS, RenderedRms(AudioChannel.Left, 95), 4);
                Assert.Equal(Calibration.ReferenceRMS, RenderedRms(AudioChannel.Right, 85), 4);
                Assert.Equal(Math.Pow(10, -5 / 20.0), RenderedRms(AudioChannel.Left, 70) / leftBefore, 3);
                Assert.Empty(run.Errors);
            }
        }

        [Theory]
        [InlineData(false, "cancelCalibrationButton")]
        [InlineData(true, "closeFrameButton")]
        public void LeavingTheRun_StopsTheTone_AndStoresNothing(bool onSettings, string button)
        {
            using (ProgramRun run = new ProgramRun())
            {
                (SettingsInnerPanel settings, CalibrationPanel calibration, RALNOFENClipPlayer player) = OpenCalibration(run);
                Ui.Press(calibration, "nextToneButton");
                Ui.Enter(ProgramRun.Field<InputField>(calibration, "measuredLevelInputField"), "70");
                Ui.Press(calibration, "nextToneButton");
                run.Frames(5);

                Ui.Press(onSettings ? (object)settings : calibration, button);
                run.Frames(5);

                Assert.False(player.IsPlaying);
                Assert.False(calibration.gameObject.activeSelf);
                Assert.True(ProgramRun.Field<GameObject>(settings, "settingsFrame").activeSelf);
                Assert.False(ProgramRun.Field<Button>(settings, "closeFrameButton").gameObject.activeSelf);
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
                Ui.Press(next);

                Ui.Enter(measured, "loud");
                Assert.False(next.interactable);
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
                Assert.InRange(LeftCrossingsPerSecond(player.Stream), 1990, 2010);

                ProgramRun.Field<Dropdown>(calibration, "stimDropdown").value = (int)Calibration.Tone.Fourk;
                Assert.True(player.IsPlaying);
                Assert.InRange(LeftCrossingsPerSecond(player.Stream), 7990, 8010);

                Ui.Press(settings, "closeFrameButton");
                Ui.Press(settings, "calibrateButton");
                Ui.Press(calibration, "nextToneButton");
                Assert.InRange(LeftCrossingsPerSecond(player.Stream), 1990, 2010);
            }
        }

        // No pod answers here: the run stops at connecting it, shows and logs why, and goes back to its start.
        [Fact]
        public void PodCalibration_WithoutAPod_ReportsTheConnectionError_AndStartsOver()
        {
            using (ProgramRun run = new ProgramRun())
            {
                SettingsInnerPanel settings = run.Find<SettingsInnerPanel>();
                PodCalibrationPanel pod = ProgramRun.Field<PodCalibrationPanel>(settings, "podCalibrationPanel");
                Text instructions = ProgramRun.Field<Text>(pod, "instructionsText");
                Dropdown ports = ProgramRun.Field<Dropdown>(pod, "comPortDropdown");
                Ui.Press(settings, "podCalibrateButton");
                run.Frames(2);
                Assert.True(pod.isActiveAndEnabled);
                Assert.False(ports.gameObject.activeInHierarchy);
                Assert.Equal(PodManager.GetPorts().Length, ports.options.Count);

                Ui.Press(pod, "continueButton");
                run.Frames(2);
                Assert.Equal("Connect Pod", instructions.text);
                Assert.True(ports.gameObject.activeInHierarchy);

                Ui.Press(pod, "continueButton");
                run.Frames(2);
                string error = ports.options.Count > 0 ? "Failed to connect to Pod" : "No ComPort selected for Pod";
                Assert.Equal("Calibration Error: " + error, instructions.text);
                Assert.Equal("Finish", ProgramRun.Field<Text>(pod, "continueButtonText").text);
                Assert.Contains(run.Errors, e => e.StartsWith("Unexpected Calibration Error: " + error));
                Assert.False(PodManager.PodInUse);
                Assert.Null(ProgramRun.Field<SoundLevelMeter>(pod, "soundLevelMeter"));

                Ui.Press(pod, "continueButton");
                run.Frames(2);
                Assert.Equal("Press \"Begin\" to initiate calibration", instructions.text);

                Ui.Press(pod, "cancelCalibrationButton");
                Assert.False(pod.gameObject.activeSelf);
                Assert.True(ProgramRun.Field<GameObject>(settings, "settingsFrame").activeSelf);
            }
        }
    }
}
