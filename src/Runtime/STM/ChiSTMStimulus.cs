// The ChiSTM ripple stimulus (a spectro-temporal ripple over many random-phase components) and its renderer.
using System;
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Synthesis;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using Stimuli.Synthesized;

namespace Stimuli.STM
{
    [PropertyChoiceTitle("ChiSTM", "ChiSTM")]
    [PropertyChoiceInfo("A spectro-temporal ripple over components of random phase, spread from the lowest frequency by the component distribution.")]
    public class ChiSTMStimulus : StimulusBase
    {
        [AppendSelection(typeof(FixedStimulusDuration), typeof(RovingStimulusDuration), typeof(ControlledStimulusDuration))]
        public ISimulusDuration StimulusDuration { get; set; }

        [AppendSelection(typeof(FixedLowestFrequency), typeof(RovingLowestFrequency))]
        public ILowestFrequency LowestFrequency { get; set; }

        [AppendSelection(typeof(FixedComponentDistribution))]
        public IComponentDistribution ComponentDistribution { get; set; }

        [AppendSelection(typeof(FixedModulation), typeof(RovingModulation), typeof(ControlledModulation))]
        public IModulationDepth ModulationDepth { get; set; }

        [AppendSelection(typeof(FixedRippleDirection), typeof(RandomRippleDirection))]
        public IRippleDirection RippleDirection { get; set; }

        [AppendSelection(typeof(FixedSpectralModulationRate))]
        public ISpectralModulationRate SpectralModulationRate { get; set; }

        [AppendSelection(typeof(FixedTemporalModulationRate))]
        public ITemporalModulationRate TemporalModulationRate { get; set; }

        public override SoundBase ConstructSound() => new ChiSTMRenderer(this);
    }

    public class ChiSTMRenderer : SoundBase
    {
        private ChiSTMStimulus Stimulus => stimBase as ChiSTMStimulus;

        public ChiSTMRenderer(ChiSTMStimulus stimulus) : base(stimulus)
        {
        }

        //The components from the lowest frequency up over the bandwidth, each of random phase
        private List<ComplexCarrierTone> GetComponents(bool target)
        {
            IComponentDistribution distribution = Stimulus.ComponentDistribution;
            double lowest = Stimulus.LowestFrequency.GetLowestFrequency(target);
            // The top is the lowest frequency raised by the bandwidth in octaves and capped at
            // half the sampling rate; for example, 250 Hz over 5 octaves gives 8000 Hz.
            double highest = Math.Min(lowest * Math.Pow(2.0, distribution.GetBandwidth()), 0.5 * Stimulus.SamplingRate);
            double spacing = distribution.GetFrequencySpacing();
            bool linear = distribution.GetComponentSpacing() == ChiSTMAudioClip.ComponentSpacing.Linear;
            var components = new List<ComplexCarrierTone>();
            // This loop has no condition of its own and ends only at the break below.
            for (int k = 0; ; k++)
            {
                // Example: with logarithmic spacing of 0.05 octave from 250 Hz, component k = 20
                // sits at 500 Hz; with linear spacing of 50 Hz, it sits at 1250 Hz.
                double frequency = linear ? lowest + k * spacing : lowest * Math.Pow(2.0, k * spacing);
                // The k > 0 test always keeps the lowest component, and a non-positive spacing
                // never rises, so the loop stops after that one component.
                if (k > 0 && (frequency > highest || spacing <= 0.0))
                {
                    break;
                }
                // Every component has unit amplitude and a phase drawn uniformly from 0 to 2π.
                components.Add(new ComplexCarrierTone(1.0, 2.0 * Math.PI * Randomizer.NextDouble(), frequency));
            }
            return components;
        }

        //Each component carries the envelope's side bands (spaced by the temporal rate) turned by its ripple phase, which falls
        //by 2 pi times the spectral rate per octave above the lowest component, so the ripple moves up for a positive rate
        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            double spectralModulationRate = Stimulus.SpectralModulationRate.GetSpectralModulationRate(target);
            if (Stimulus.RippleDirection.GetRippleDirection(target) == RippleDirection.Down)
            {
                // Flipping the sign of the spectral rate reverses the direction in which the
                // ripple moves across frequency.
                spectralModulationRate *= -1;
            }
            double temporalModulationRate = Stimulus.TemporalModulationRate.GetTemporalModulationRate(target);
            double modulationDepth = Stimulus.ModulationDepth.GetModulationDepth(target);

            List<ComplexCarrierTone> components = GetComponents(target);
            // components always holds at least the k = 0 entry, so index 0 exists.
            double lowest = components[0].frequency;
            // A new random start phase is drawn for each buffer, shifting where the ripple begins.
            double startPhase = 2.0 * Math.PI * Randomizer.NextDouble();
            // A single cache is passed to every GetSideBands call for this buffer.
            var sideBandCache = new Dictionary<int, double>();
            var tones = new List<ComplexCarrierTone>();
            foreach (ComplexCarrierTone component in components)
            {
                // Example: at 2 cycles per octave, a component one octave above the lowest has a
                // ripple phase equal to startPhase minus 4π.
                double ripplePhase = startPhase - 2.0 * Math.PI * spectralModulationRate * Math.Log(component.frequency / lowest, 2.0);
                //Side bands asked for at a unit spacing, so that each one's index is its offset from the component
                foreach (ComplexCarrierTone band in Stimulus.ModulationDepth.GetSideBands(modulationDepth, component, sideBandCache, 1.0, 0.0))
                {
                    // Rounding turns each side band's offset from its component into a whole
                    // index, for example -1, 0 or +1.
                    int sideBand = (int)Math.Round(band.frequency - component.frequency);
                    // Example: a 1000 Hz component with side bands ±1 at 4 Hz gives tones at 996,
                    // 1000 and 1004 Hz. The upper band is turned by +ripplePhase, the lower by
                    // -ripplePhase, and the centre is left unturned.
                    tones.Add(new ComplexCarrierTone(component.frequency + sideBand * temporalModulationRate,
                        band.amplitude * Complex64.FromPolarCoordinates(1.0 / Math.Sqrt(components.Count), sideBand * ripplePhase)));
                }
            }

            double duration = Stimulus.StimulusDuration.GetStimulusDuration(target);
            // All tones are composed in the frequency domain over the chosen duration and then
            // passed through the gate.
            return SynthesizedRendering.Gate(new SingleFrequencyDomainToneComposer(tones, duration), duration);
        }
    }
}
