// The gap detection stimulus (a noise with a gap of reduced level) and its renderer.
using System;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using Stimuli.Synthesized;

namespace Stimuli.GapDetection
{
    [PropertyChoiceTitle("Gap Detection", "GapDetection")]
    [PropertyChoiceInfo("A gaussian noise with a gap whose depth, duration and position are set; the gap's edges are ramped.")]
    public class GapDetectionStimulus : StimulusBase
    {
        [AppendSelection(typeof(FixedStimulusDuration), typeof(RovingStimulusDuration), typeof(ControlledStimulusDuration))]
        public ISimulusDuration StimulusDuration { get; set; }

        [AppendSelection(typeof(FixedGapDuration), typeof(RovingGapDuration), typeof(ControlledGapDuration))]
        public IGapDuration GapDuration { get; set; }

        [AppendSelection(typeof(FixedGapDepth), typeof(RovingGapDepth), typeof(ControlledGapDepth))]
        public IGapDepth GapDepth { get; set; }

        [AppendSelection(typeof(FixedGapPosition), typeof(RovingGapPosition))]
        public IGapPosition GapPosition { get; set; }

        [AppendSelection(typeof(NoGapStimulusFilter), typeof(BandpassGapStimulusFilter))]
        public IGapStimulusFilter StimulusFilter { get; set; }

        public override SoundBase ConstructSound() => new GapDetectionRenderer(this);
    }

    public class GapDetectionRenderer : SoundBase
    {
        /// <summary>
        /// Length in seconds of the cosine ramp at each gap edge; gaps shorter than 2 ms get a ramp
        /// of half the gap instead.
        /// </summary>
        public const double GapRampDuration = 0.001;

        private GapDetectionStimulus Stimulus => stimBase as GapDetectionStimulus;

        public GapDetectionRenderer(GapDetectionStimulus stimulus) : base(stimulus)
        {
        }

        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            double rate = Stimulus.SamplingRate;
            double duration = Stimulus.StimulusDuration.GetStimulusDuration(target);
            // The sample count comes from the rounded duration times the rate; for example, 0.5 s
            // at 48000 Hz gives 24000 samples.
            float[] samples = new float[(int)Math.Round(duration * rate)];
            // Each buffer fills with new noise seeded from the shared Randomizer.
            new ContinuousWhiteNoiseStream(1.0 / Math.Sqrt(2.0), new Random(Randomizer.Next())).Read(samples, 0, samples.Length);

            //The gap's middle sits at the stimulus middle plus the offset, kept so the longest gap fits inside the onset and offset ramps
            double gap = Math.Max(0.0, Stimulus.GapDuration.GetDuration(target));
            double margin = 0.5 * Stimulus.GapDuration.GetMaxDuration() + SynthesizedRendering.RampDuration;
            double middle = 0.5 * duration + Stimulus.GapPosition.GetOffset(target);
            // Example: with a duration of 0.5 s, a margin of 0.04 s and an offset of 0.3 s, the
            // middle 0.55 is clamped to 0.46. If the margin reaches half the duration, the gap is
            // centred and the offset is ignored.
            middle = margin < 0.5 * duration ? Math.Min(duration - margin, Math.Max(margin, middle)) : 0.5 * duration;

            // Depth in dB becomes a linear gain: 20 dB gives 0.1 and 100 dB gives 1e-5, while a
            // negative depth is clamped to 0, giving gain 1 and no audible gap.
            double gain = Math.Pow(10.0, -Math.Max(0.0, Stimulus.GapDepth.GetDepth(target)) / 20.0);
            double ramp = Math.Min(GapRampDuration, 0.5 * gap);
            int start = (int)Math.Round((middle - 0.5 * gap) * rate);
            int end = (int)Math.Round((middle + 0.5 * gap) * rate);
            // Start and end can fall outside the buffer, and the loop bounds clip them to valid
            // indexes.
            for (int i = Math.Max(0, start); i < Math.Min(samples.Length, end); i++)
            {
                double edge = Math.Min(i - start, end - i) / rate;
                // fall is 1 at a gap edge and drops to 0 one ramp length inside it, so the
                // multiplier below eases from full level down to gain.
                double fall = ramp > 0.0 && edge < ramp ? 0.5 + 0.5 * Math.Cos(Math.PI * edge / ramp) : 0.0;
                samples[i] *= (float)(gain + (1.0 - gain) * fall);
            }

            // The filter runs after the gap is cut, so the bandpass RMS restore also counts the
            // attenuated gap.
            Stimulus.StimulusFilter.ApplyFilter(samples);
            return SynthesizedRendering.Gate(new SimpleAudioClip(samples, 1, (float)rate), duration);
        }
    }
}
