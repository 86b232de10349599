/*
 * Helpers that act on uGUI controls as a user would, inspect loaded scenes, and measure the
 * per-channel RMS of an audio stream. Press and Enter fire the same events as a click or a
 * finished edit. Press fails the test, rather than skipping, when the button could not really be
 * pressed.
 */
using System;
using System.Linq;
using RALNOFEN.Audio;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Startup
{
    // What a user sees and touches in the windows: buttons, fields, loaded scenes.
    internal static class Ui
    {
        // A user can only press a button that is shown and enabled.
        public static void Press(Button button)
        {
            Assert.True(button.gameObject.activeInHierarchy, $"{button.name} is hidden");
            Assert.True(button.interactable, $"{button.name} is disabled");
            button.onClick.Invoke();
        }

        /// <summary>
        /// Looks up the owner's Button field by name through ProgramRun.Field, then presses it
        /// under the same rules.
        /// </summary>
        public static void Press(object owner, string button) => Press(ProgramRun.Field<Button>(owner, button));

        public static void Enter(InputField field, string text)
        {
            field.text = text;
            field.onEndEdit.Invoke(text);
        }

        public static bool Loaded(string scene) => SceneManager.GetSceneByName(scene).IsValid();

        /// <summary>
        /// A scene that is loaded but has any deactivated root object counts as loaded but not
        /// shown.
        /// </summary>
        public static bool Shown(string scene) => Loaded(scene) && SceneManager.GetSceneByName(scene).GetRootGameObjects().All(go => go.activeSelf);

        // RMS of each channel of a stream over one second, after its onset ramp.
        public static double[] ChannelRms(IBGCStream stream)
        {
            int channels = stream.Channels;
            // The first 50 ms are read and then discarded. At 44100 Hz in stereo, skip is 2205,
            // frames is 44100, and the buffer holds (2205 + 44100) * 2 = 92610 floats.
            int skip = (int)(0.05 * stream.SamplingRate);
            int frames = (int)stream.SamplingRate;
            float[] data = new float[(skip + frames) * channels];
            int read = 0;
            // Read may return fewer samples than asked, so reading repeats until the buffer is
            // full; a return of zero or less fails the test.
            while (read < data.Length)
            {
                int got = stream.Read(data, read, data.Length - read);
                Assert.True(got > 0, "the stream ended within a second");
                read += got;
            }
            double[] rms = new double[channels];
            for (int c = 0; c < channels; c++)
            {
                double sum = 0;
                for (int f = skip; f < skip + frames; f++)
                {
                    // Samples are interleaved, so channel c of frame f sits at f * channels + c;
                    // the square is taken in double.
                    sum += data[f * channels + c] * (double)data[f * channels + c];
                }
                // The mean is taken over the measured frames only, leaving out the skipped onset.
                rms[c] = Math.Sqrt(sum / frames);
            }
            return rms;
        }
    }
}
