/*
 * Edits a new assessment through the editor's own widgets, then checks the results: the saved
 * shared assessment, a WAV file written from the visualization and measured with Signal, and the
 * clips built by the test task. Rows are found by their visible label text, so the tests follow
 * the editor's layout rather than its field names. EditToneAssessment adds the Level Regulator
 * before filling in Presentation Level, and Waveform Composition before Frequency and Duration.
 * Steps that wait on worker threads poll with Until and sleep for a millisecond between checks.
 */
using System;
using System.IO;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.UI.Dialogs;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Program.Tests.ProgramRun;

namespace Program.Tests.Stimuli
{
    public class AssessmentEditorTests
    {
        // The first of the editor's rows titled label that holds a widget W.
        private static W Row<W>(AssessmentSettingsUI ui, string label) where W : Component =>
            Field<GameObject>(ui, "editorArea").GetComponentsInChildren<Text>()
                .Where(t => t.gameObject.name == "Label" && t.text == label && t.transform.parent.name == "Container")
                .Select(t => t.transform.parent.GetComponentInChildren<W>()).First(w => w != null);

        private static void Enter(AssessmentSettingsUI ui, string label, string text)
        {
            InputField field = Row<InputField>(ui, label);
            field.text = text;
            field.onEndEdit.Invoke(text);
        }

        /// <summary>
        /// Picks the option whose text matches, then presses the first Button under the dropdown's
        /// parent, the row's add button.
        /// </summary>
        private static void Add(AssessmentSettingsUI ui, string list, string choice)
        {
            Dropdown dropdown = Row<Dropdown>(ui, list);
            dropdown.value = dropdown.options.FindIndex(o => o.text == choice);
            dropdown.transform.parent.GetComponentInChildren<Button>().onClick.Invoke();
        }

        // Opens a new assessment in the editor, as the title window's New Assessment does, and makes it a named 500 ms
        // 2 kHz tone at 60 dB SPL through the editor's widgets.
        private static AssessmentSettingsUI EditToneAssessment(ProgramRun run)
        {
            // Open dialogs, such as the first-start recalibration prompt, are answered OK until
            // none is showing, so none hides the editor.
            while (ModalDialog.Instance.IsShowing)
            {
                ModalDialog.Instance.Respond(ModalDialog.Response.OK);
                run.Frames(30);
            }
            // Pushing an empty AssessmentInfo opens the editor; Until must see the editor panel
            // within its limit of 200.
            run.Menu.PushSharedAssessmentToEditor(new AssessmentInfo());
            Assert.True(run.Until(() => run.Find<AssessmentSettingsUI>() != null, 200));
            run.Frames(30);
            var ui = run.Find<AssessmentSettingsUI>();

            Enter(ui, "Assessment Name", "Tone Test");
            Add(ui, "Transforms", "Level Regulator");
            Enter(ui, "Presentation Level", "60");
            Add(ui, "Stimuli", "Waveform Composition");
            Enter(ui, "Frequency", "2000");
            Enter(ui, "Duration", "500");
            return ui;
        }

        [Fact]
        public void EditedAssessmentIsSavedAndItsVisualizedStimulusFollowsTheEdits()
        {
            using var run = new ProgramRun();
            var ui = EditToneAssessment(run);

            Field<Button>(ui, "saveButton").onClick.Invoke();
            run.Frames(5);
            Assert.Equal("Assessment Saved", ModalDialog.Instance.Title);
            // The saved assessment is read back by its entered name and must hold exactly one
            // stimulus, of the waveform composition type.
            AssessmentInfo saved = Serialization.AssessmentSerialization.GetSharedAssessment("Tone Test");
            Assert.IsType<global::Stimuli.Synthesized.WaveformCompositionStimulus>(Assert.Single(saved.StimulusCollection.Stimuli));

            ModalDialog.Instance.Respond(ModalDialog.Response.OK);
            Field<Button>(ui, "visualizeButton").onClick.Invoke();
            // The panel shows its plot once the stimuli are built on the worker threads.
            Assert.True(run.Until(() =>
            {
                // The sleep gives the worker threads time between checks; the failure message
                // lists run.Errors.
                System.Threading.Thread.Sleep(1);
                return run.Find<VisualizationPanelUI>() is VisualizationPanelUI p && Field<AssessmentInfo>(p, "assessment") != null && !Field<bool>(p, "waiting");
            }, 10000), string.Join("\n", run.Errors));
            Field<Button>(run.Find<VisualizationPanelUI>(), "saveWavButton").onClick.Invoke();
            // Single fails unless exactly one file by that name exists anywhere under the data
            // folder.
            string wav = Directory.GetFiles(run.DataFolder, "Tone Test_Target.wav", SearchOption.AllDirectories).Single();
            Assert.True(WaveEncoding.LoadFile(wav, out int rate, out float[] samples, out int channels));

            // Duration is samples / channels / rate; at 44100 Hz in stereo, 44100 floats make
            // 22050 frames, or 0.5 s, compared to three decimals.
            Assert.Equal(0.5, samples.Length / channels / (double)rate, 3);
            // LevelDb converts the louder channel's RMS to dB SPL through the calibration,
            // compared to whole decibels.
            Assert.Equal(60.0, Signal.LevelDb(samples, channels), 0);
            Assert.Equal(2000.0, Signal.PeakFrequency(Signal.Channel(samples, channels, 0), rate), 0);
            Assert.Empty(run.Errors);
        }

        [Fact]
        public void TestButtonRunsTheEditedAssessmentsTask()
        {
            using var run = new ProgramRun();
            var ui = EditToneAssessment(run);

            Field<Button>(ui, "testButton").onClick.Invoke();
            // The four-interval task builds its trial set from the edited stimulus.
            Assert.True(run.Until(() =>
            {
                System.Threading.Thread.Sleep(1);
                // Ready once every index up to the length of trialSet reports SoundReady from the
                // engine's renderer.
                return run.Find<QAAQTaskEngine>() is QAAQTaskEngine e && Field<StimulusCollectionRenderer>(e, "stim") is StimulusCollectionRenderer r
                    && Field<bool[]>(e, "trialSet").Select((_, i) => r.SoundReady(i)).All(x => x);
            }, 10000), ModalDialog.Instance.Title + string.Join("\n", run.Errors));
            var engine = run.Find<QAAQTaskEngine>();
            Assert.Equal("Tone Test", Field<string>(engine, "assessmentName"));
            Assert.Equal(0.5, Field<StimulusCollectionRenderer>(engine, "stim").GetClip(0).Duration(), 3);
        }
    }
}
