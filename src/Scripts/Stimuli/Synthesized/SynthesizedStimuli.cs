// The synthesized stimuli (waveform composition, pulsed pure tone, white noise, Nyquist-packed tones) and their renderers.
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Synthesis;
using RALNOFEN.Audio.Windowing;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    /// <summary>
    /// Gate truncates a stream to a duration and applies a Hann window with onset and offset ramps.
    /// </summary>
    public static class SynthesizedRendering
    {
        /// <summary>
        /// Gate windows over 2 × min(RampDuration, half the duration). A 0.5 s stimulus gets 0.02 s
        /// and a 0.012 s stimulus gets 0.012 s, so the ramps never exceed the stimulus.
        /// </summary>
        public const double RampDuration = 0.01;

        //A stream cut to the duration, with raised-cosine onset and offset ramps
        public static IBGCStream Gate(IBGCStream stream, double duration) =>
            stream.Truncate(duration).Window(Function.Hann, 2.0 * Math.Min(RampDuration, 0.5 * duration));
    }

    [PropertyChoiceTitle("Waveform Composition", "WaveformComposition")]
    [PropertyChoiceInfo("Components chosen by a spectral composition, each rendered with the chosen waveform.")]
    public class WaveformCompositionStimulus : StimulusBase
    {
        [AppendSelection(typeof(SingleFrequencyComposition), typeof(HarmonicComplexComposition), typeof(SpectralBandComposition), typeof(SpectralRangeComposition))]
        public ISpectralComposition SpectralComposition { get; set; }

        [AppendSelection(typeof(SineWaveform), typeof(SquareWaveform), typeof(TriangleWaveform))]
        public IWaveform Waveform { get; set; }

        [AppendSelection(typeof(FixedStimulusDuration), typeof(RovingStimulusDuration), typeof(ControlledStimulusDuration))]
        public ISimulusDuration StimulusDuration { get; set; }

        public override SoundBase ConstructSound() => new WaveformCompositionRenderer(this);
    }

    public class WaveformCompositionRenderer : SoundBase
    {
        private WaveformCompositionStimulus Stimulus => stimBase as WaveformCompositionStimulus;

        public WaveformCompositionRenderer(WaveformCompositionStimulus stimulus) : base(stimulus)
        {
        }

        /// <summary>
        /// The composition supplies the frequencies, the chosen waveform turns them into a summed
        /// stream, and the result is gated to this presentation's duration.
        /// </summary>
        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            List<double> frequencies = Stimulus.SpectralComposition.GetFrequencies().ToList();
            // Each tone gets 1/sqrt(n), so 4 components get 0.5 each. Max(1, …) keeps an empty
            // list from dividing by zero; in that case no tones are made.
            double amplitude = 1.0 / Math.Sqrt(Math.Max(1, frequencies.Count));
            IBGCStream stream = Stimulus.Waveform.GetStream(frequencies.Select(f => new ComplexCarrierTone(f, amplitude)));
            return SynthesizedRendering.Gate(stream, Stimulus.StimulusDuration.GetStimulusDuration(target));
        }
    }

    [PropertyChoiceTitle("Pulsed Pure Tone", "PulsedPuretone")]
    [PropertyChoiceInfo("A train of tone pulses; each period is the duration over the pulse count, sounding for its duty cycle.")]
    [IntFieldDisplay("PulseCount", "Pulse Count", 3, 1, 1000, "pulses")]
    public class PulsedPuretoneStimulus : StimulusBase
    {
        [AppendSelection(typeof(FixedFrequency), typeof(Roving123Frequency), typeof(ControlledFrequency))]
        public IFrequency Frequency { get; set; }

        [AppendSelection(typeof(FixedDutyCycle), typeof(RovingDutyCycle), typeof(ControlledSimpleDutyCycle))]
        public IDutyCycle DutyCycle { get; set; }

        [AppendSelection(typeof(FixedStimulusDuration), typeof(RovingStimulusDuration), typeof(ControlledStimulusDuration))]
        public ISimulusDuration StimulusDuration { get; set; }

        [DisplayInputField("PulseCount")]
        public int PulseCount { get; set; }

        public override SoundBase ConstructSound() => new PulsedPuretoneRenderer(this);
    }

    public class PulsedPuretoneRenderer : SoundBase
    {
        private PulsedPuretoneStimulus Stimulus => stimBase as PulsedPuretoneStimulus;

        public PulsedPuretoneRenderer(PulsedPuretoneStimulus stimulus) : base(stimulus)
        {
        }

        /// <summary>
        /// count is at least 1, and period = duration / count. onTime is the period times the duty
        /// cycle clamped to 0..1. For example, 1 s, 4 pulses and duty 0.5 give periods of 0.25 s,
        /// each 0.125 s of tone followed by 0.125 s of silence.
        /// </summary>
        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            int count = Math.Max(1, Stimulus.PulseCount);
            double period = Stimulus.StimulusDuration.GetStimulusDuration(target) / count;
            double onTime = period * Math.Min(1.0, Math.Max(0.0, Stimulus.DutyCycle.GetDutyCycle()));
            double frequency = Stimulus.Frequency.GetFrequency();
            var pulses = new StreamConcatenator();
            for (int i = 0; i < count; i++)
            {
                // Each pulse is gated on its own, so every pulse gets its own ramps, capped at
                // half of onTime. The padding fills out the rest of the period.
                pulses.AddStream(SynthesizedRendering.Gate(new SineWave(1.0, frequency), onTime).PadBy(0.0, period - onTime));
            }
            return pulses;
        }
    }

    [PropertyChoiceTitle("White Noise", "WhiteNoise")]
    public class WhiteNoiseStimulus : StimulusBase
    {
        [AppendSelection(typeof(FixedStimulusDuration), typeof(RovingStimulusDuration), typeof(ControlledStimulusDuration))]
        public ISimulusDuration StimulusDuration { get; set; }

        public override SoundBase ConstructSound() => new WhiteNoiseRenderer(this);
    }

    public class WhiteNoiseRenderer : SoundBase
    {
        private WhiteNoiseStimulus Stimulus => stimBase as WhiteNoiseStimulus;

        public WhiteNoiseRenderer(WhiteNoiseStimulus stimulus) : base(stimulus)
        {
        }

        /// <summary>
        /// The noise is scaled by 1/sqrt(2), and its Random is seeded from the stimulus Randomizer,
        /// which ties the noise sequence to that randomizer.
        /// </summary>
        protected override IBGCStream BuildBuffer(bool target, int index) =>
            SynthesizedRendering.Gate(new ContinuousWhiteNoiseStream(1.0 / Math.Sqrt(2.0), new Random(Randomizer.Next())),
                Stimulus.StimulusDuration.GetStimulusDuration(target));
    }

    [PropertyChoiceTitle("Nyquist-Packed Tones", "NyquestPackedTones")]
    [PropertyChoiceInfo("Every harmonic of the fundamental below the Nyquist frequency, each of random phase.")]
    public class NyquestPackedTonesStimulus : StimulusBase
    {
        [AppendSelection(typeof(FixedFrequency_Low), typeof(Roving123Frequency_Low), typeof(ControlledFrequency_Low))]
        [PropertyGroupTitle("Fundamental Frequency", "")]
        public IFrequency Frequency { get; set; }

        [AppendSelection(typeof(FixedStimulusDuration), typeof(RovingStimulusDuration), typeof(ControlledStimulusDuration))]
        public ISimulusDuration StimulusDuration { get; set; }

        public override SoundBase ConstructSound() => new NyquestPackedTonesRenderer(this);
    }

    public class NyquestPackedTonesRenderer : SoundBase
    {
        private NyquestPackedTonesStimulus Stimulus => stimBase as NyquestPackedTonesStimulus;

        public NyquestPackedTonesRenderer(NyquestPackedTonesStimulus stimulus) : base(stimulus)
        {
        }

        /// <summary>
        /// count = ceil(nyquist / f0) − 1 keeps harmonics strictly below Nyquist. At a rate of
        /// 44100 and f0 = 1000, ceil(22.05) − 1 gives 22 harmonics, the top one at 22000. At f0 =
        /// 1050, ceil(21) − 1 gives 20, which leaves out 22050 itself. A fundamental of zero or
        /// less gives no tones.
        /// </summary>
        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            double fundamental = Stimulus.Frequency.GetFrequency();
            double nyquist = 0.5 * Stimulus.SamplingRate;
            int count = fundamental > 0.0 ? (int)Math.Ceiling(nyquist / fundamental) - 1 : 0;
            double amplitude = 1.0 / Math.Sqrt(Math.Max(1, count));
            // Harmonic k has frequency k·f0, amplitude 1/sqrt(count), and a phase drawn uniformly
            // from [0, 2π) by Randomizer.
            var tones = Enumerable.Range(1, Math.Max(0, count))
                .Select(k => new ComplexCarrierTone(k * fundamental, Complex64.FromPolarCoordinates(amplitude, 2.0 * Math.PI * Randomizer.NextDouble())))
                .ToList();
            double duration = Stimulus.StimulusDuration.GetStimulusDuration(target);
            // The composer is given the duration directly, so only the window is applied. It uses
            // the same ramp formula as Gate.
            return new SingleFrequencyDomainToneComposer(tones, duration).Window(Function.Hann, 2.0 * Math.Min(SynthesizedRendering.RampDuration, 0.5 * duration));
        }
    }
}
