// The glide stimulus (a tone sweeping from its carrier frequency to a final frequency) and its renderer.
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using Stimuli.Synthesized;

namespace Stimuli.Glide
{
    [PropertyChoiceTitle("Glide", "Glide")]
    [PropertyChoiceInfo("A tone sweeping over the stimulus duration from its carrier frequency, up or down by the frequency change, along the glide function.")]
    public class GlideStimulus : StimulusBase
    {
        [AppendSelection(typeof(FixedStimulusDuration), typeof(RovingStimulusDuration), typeof(ControlledStimulusDuration))]
        public ISimulusDuration StimulusDuration { get; set; }

        [AppendSelection(typeof(FixedSingleToneCarrierDistribution), typeof(RovingSingleToneCarrierDistribution))]
        public ICarrierDistribution CarrierDistribution { get; set; }

        [AppendSelection(typeof(DeltaFrequencyChange), typeof(FactorFrequencyChange))]
        public IFrequencyChange FrequencyChange { get; set; }

        [AppendSelection(typeof(FixedGlideDirection), typeof(RandomGlideDirection))]
        public IGlideDirection GlideDirection { get; set; }

        [AppendSelection(typeof(LinearGlideFunction), typeof(ExponentialGlideFunction))]
        public IGlideFunction GlideFunction { get; set; }

        public override SoundBase ConstructSound() => new GlideRenderer(this);
    }

    public class GlideRenderer : SoundBase
    {
        /// <summary>
        /// The as cast yields null if stimBase is not a GlideStimulus.
        /// </summary>
        private GlideStimulus Stimulus => stimBase as GlideStimulus;

        public GlideRenderer(GlideStimulus stimulus) : base(stimulus)
        {
        }

        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            // Duration in seconds, chosen separately for the target or standard interval.
            double duration = Stimulus.StimulusDuration.GetStimulusDuration(target);
            // The carrier tone provides both the start frequency and the amplitude used for every
            // sample.
            ComplexCarrierTone tone = Stimulus.CarrierDistribution.GetCarrierTone(target);
            // The direction is resolved first and then applied by the chosen delta or factor rule
            // to the carrier frequency.
            double finalFrequency = Stimulus.FrequencyChange.GetFinalFrequency(tone.frequency, target, Stimulus.GlideDirection.GetGlideDirection(target));
            // The buffer length is the rounded product of duration and sampling rate.
            float[] samples = new float[(int)System.Math.Round(duration * Stimulus.SamplingRate)];
            // The glide function writes the whole sweep into the array in place.
            Stimulus.GlideFunction.PopulateSamples(samples, tone, finalFrequency);
            // The filled array is wrapped as a one-channel clip at the stimulus rate, and duration
            // is passed to the gate.
            return SynthesizedRendering.Gate(new SimpleAudioClip(samples, 1, (float)Stimulus.SamplingRate), duration);
        }
    }
}
