using System;
using System.IO;
using System.Linq;
using RALNOFEN.Parameters;
using Stimuli;
using Stimuli.SpatialRelease;
using Stimuli.Synthesized;
using Stimuli.Transforms;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Program.Tests.ProgramRun;

namespace Program.Tests.Auditory
{
    /// <summary>Builds an assessment as the editor would and runs it as the editor's test button does.</summary>
    internal static class AuditoryTask
    {
        public static AssessmentInfo Assessment(ITaskConfiguration task, params StimulusBase[] stimuli)
        {
            var assessment = new AssessmentInfo { Name = "Auditory", TaskConfiguration = task };
            assessment.BuildPartialPropertyGroup();
            assessment.StimulusCollection.Stimuli.AddRange(stimuli);
            // Level regulated, so no warning stage comes first
            assessment.StimulusCollection.TransformCollection.Transforms.Add(new LevelRegulatorTransform());
            // Built a second time so that the group is made after the stimuli and the transform
            // have been added, not only before.
            assessment.BuildPartialPropertyGroup();
            return assessment;
        }

        // The editor's test button: a battery of one assessment stage; returns the task's engine once it has begun
        public static T Run<T>(ProgramRun run, AssessmentInfo assessment, string begunField = "assessment") where T : MonoBehaviour
        {
            BatteryManager.RunTestAssessment(assessment, run.Menu);
            T engine = null;
            // The engine counts as begun only once it is found and its begunField is non-null. The
            // lambda keeps the last engine it found, which is what gets returned.
            Assert.True(run.Until(() => (engine = run.Find<T>()) != null && Field<object>(engine, begunField) != null, 3000), "the task did not begin");
            return engine;
        }

        // Waits for the button to be offered, presses it once, and waits until the task has taken the answer
        public static void Answer(ProgramRun run, UnityEngine.UI.Button button)
        {
            // The button must be offered before the press, or Press would act on a button the task
            // is not yet taking.
            Assert.True(run.Until(() => CanPress(button), 3000), button.name + " was not offered");
            Press(button);
            // Once the button is withdrawn the press was taken, so a following Answer cannot see
            // this same button still offered and press it twice.
            Assert.True(run.Until(() => !CanPress(button), 3000), button.name + " was not taken");
        }

        // The task's sound is playing
        public static bool Playing(object engine) => Field<RALNOFEN.Audio.RALNOFENClipPlayer>(engine, "clipPlayer").IsPlaying;

        // A module's sound file as its library reads it: 16-bit PCM mono at 44100 Hz, a short tone
        public static byte[] Wav(double seconds = 0.03, double frequency = 500)
        {
            // With the defaults, 44100 × 0.03 s gives 1323 samples, so the data chunk is 2 × 1323
            // = 2646 bytes and the RIFF size is 36 + 2646 = 2682.
            int count = (int)(44100 * seconds);
            var bytes = new MemoryStream();
            using (var writer = new BinaryWriter(bytes))
            {
                writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + 2 * count);
                writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
                // The fmt chunk is 16 bytes: format 1 (PCM), 1 channel, 44100 Hz, byte rate 88200
                // (2 bytes × 44100), block align 2, 16 bits per sample.
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(44100);
                writer.Write(2 * 44100);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
                writer.Write(2 * count);
                for (int i = 0; i < count; i++)
                {
                    // A peak of 8000 keeps the tone well inside the 16-bit range of ±32767.
                    writer.Write((short)(8000 * Math.Sin(2 * Math.PI * frequency * i / 44100)));
                }
            }
            // The using block has closed the stream by now, but MemoryStream.ToArray still returns
            // its contents after closing.
            return bytes.ToArray();
        }

        // A module's folder in this run's data folder
        public static string ModuleFolder(string module)
        {
            string folder = RALNOFEN.IO.DataManagement.PathForDataSubDirectory("Modules", module);
            Directory.CreateDirectory(folder);
            return folder;
        }

        // The digits and dichotic sentences modules as their downloads leave them: a tone per digit, per sentence
        public static void WriteDigitsModule()
        {
            string folder = ModuleFolder("Digits");
            for (int digit = 0; digit <= 9; digit++)
            {
                // The files run from Digit_00 to Digit_09, each 0.05 s long, from 300 Hz up to 750
                // Hz in steps of 50.
                File.WriteAllBytes(Path.Combine(folder, $"Digit_{digit:D2}.wav"), Wav(0.05, 300 + 50 * digit));
            }
        }

        public static void WriteDsiModule()
        {
            string folder = ModuleFolder("DSI");
            for (int sentence = 1; sentence <= 6; sentence++)
            {
                // The files run from DSI_1 to DSI_6, each 0.1 s long, from 240 Hz up to 440 Hz in
                // steps of 40.
                File.WriteAllBytes(Path.Combine(folder, $"DSI_{sentence}.wav"), Wav(0.1, 200 + 40 * sentence));
            }
        }

        // The English CRM corpus in the data folder, as its download leaves it (a folder per talker, a file per sentence):
        // every sentence of talker 0 with the callsign Charlie, and one sentence of each other talker
        public static void WriteCrmModule()
        {
            string corpus = ModuleFolder("CRMCorpus");
            byte[] sentence = Wav();
            for (var talker = Talker._0; talker < Talker.MAX; talker++)
            for (var color = SelectionColor.Blue; color < SelectionColor.MAX; color++)
            for (var number = SelectionNumber._1; number < SelectionNumber.MAX; number++)
            {
                // Since && binds tighter than ||, talker 0 gets every color and number and each
                // other talker gets only Blue with number 1. Every file holds the same tone.
                if (talker == Talker._0 || color == SelectionColor.Blue && number == SelectionNumber._1)
                {
                    string folder = Path.Combine(corpus, talker.ToAssetName(TalkerLanguage.English));
                    Directory.CreateDirectory(folder);
                    File.WriteAllBytes(Path.Combine(folder, Callsign.Charlie.ToFilename() + color.ToFilename() + number.ToFilename() + ".wav"), sentence);
                }
            }
        }

        // A CRM sentence stimulus: talker 0 says "Charlie" and a random color and number, with no maskers
        public static SpatialReleaseStimulus CrmSentence()
        {
            var stimulus = new SpatialReleaseStimulus
            {
                TargetProperties = new TargetCRMTrack { TalkerSelection = new FixedTalker(), CallsignSelection = new FixedCallsign() },
                MaskingTrackA = new DisabledMaskingTrack(),
                MaskingTrackB = new DisabledMaskingTrack(),
            };
            return stimulus;
        }

        // A short noise, the plainest stimulus
        public static WhiteNoiseStimulus Noise(double milliseconds = 100)
        {
            var noise = new WhiteNoiseStimulus { StimulusDuration = new FixedStimulusDuration { Value = milliseconds, StandardValue = milliseconds } };
            return noise;
        }

        // A listener's click on an interval button (it only takes clicks while it is choosable)
        public static void Click(PsuedoButton button) => ((IPointerClickHandler)button).OnPointerClick(new PointerEventData(null));

        // The task's log: its JSON header and its records, split by the delimiter
        public static string[][] Log(ProgramRun run, string name = "Auditory")
        {
            string file = Directory.GetFiles(run.DataFolder, "*.log", SearchOption.AllDirectories)
                .Single(f => Path.GetFileName(f).Contains("_" + name + "_"));
            // Skip(1) drops the JSON header line.
            return File.ReadAllLines(file).Skip(1).Select(l => l.Split('|')).ToArray();
        }

        // The battery's log records (after its header)
        public static string[] BatteryLog(ProgramRun run)
        {
            // This assumes the task log's name contains "_Auditory_". A task with another name
            // would leave two logs matching here, and Single would throw.
            string file = Directory.GetFiles(run.DataFolder, "*.log", SearchOption.AllDirectories).Single(f => !Path.GetFileName(f).Contains("_Auditory_"));
            return File.ReadAllLines(file).Skip(1).ToArray();
        }
    }
}
