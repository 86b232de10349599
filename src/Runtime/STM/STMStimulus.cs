// The spectro-temporally modulated (ripple) stimulus and its fixed modulation rates.
using RALNOFEN.Parameters;

namespace Stimuli.STM
{
    [PropertyChoiceTitle("Spectro-Temporal Modulation", "STM")]
    public class STMStimulus : StimulusBase
    {
        [AppendSelection(typeof(FixedStimulusDuration), typeof(RovingStimulusDuration), typeof(ControlledStimulusDuration))]
        public ISimulusDuration StimulusDuration { get; set; }

        /// <summary>
        /// Carrier choices cover noise, a band, and fixed or roving harmonic complexes; no
        /// single-tone carrier is offered here.
        /// </summary>
        [AppendSelection(typeof(NoiseCarrierDistribution), typeof(BandCarrierDistribution), typeof(FixedHarmonicComplexCarrierDistribution), typeof(RovingHarmonicComplexCarrierDistribution))]
        public ICarrierDistribution CarrierDistribution { get; set; }

        [AppendSelection(typeof(FixedModulation), typeof(RovingModulation), typeof(ControlledModulation))]
        public IModulationDepth ModulationDepth { get; set; }

        /// <summary>
        /// The direction is read per interval and may be fixed or drawn at random.
        /// </summary>
        [AppendSelection(typeof(FixedRippleDirection), typeof(RandomRippleDirection))]
        public IRippleDirection RippleDirection { get; set; }

        [AppendSelection(typeof(FixedSpectralModulationRate))]
        public ISpectralModulationRate SpectralModulationRate { get; set; }

        [AppendSelection(typeof(FixedTemporalModulationRate))]
        public ITemporalModulationRate TemporalModulationRate { get; set; }

        public override SoundBase ConstructSound() => new STMRenderer(this);
    }

    /// <summary>
    /// Spectral rate in cycles per octave, with a default of 2 for both the target and standard
    /// fields.
    /// </summary>
    [DoubleFieldDisplay("Value", "Spectral Modulation Rate", 2.0, 0.0, 100.0, "cyc/oct")]
    [DoubleFieldDisplay("StandardValue", "Standard Spectral Modulation Rate", 2.0, 0.0, 100.0, "cyc/oct")]
    public class FixedSpectralModulationRate : SimpleDoubleValueStore, ISpectralModulationRate
    {
        /// <summary>
        /// Passing target to GetValue lets the target and standard intervals hold separate rates.
        /// </summary>
        double ISpectralModulationRate.GetSpectralModulationRate(bool target) => GetValue(target);
    }

    /// <summary>
    /// Temporal rate in Hz, with a default of 4 for both the target and standard fields.
    /// </summary>
    [DoubleFieldDisplay("Value", "Temporal Modulation Rate", 4.0, 0.0, 1000.0, "Hz")]
    [DoubleFieldDisplay("StandardValue", "Standard Temporal Modulation Rate", 4.0, 0.0, 1000.0, "Hz")]
    public class FixedTemporalModulationRate : SimpleDoubleValueStore, ITemporalModulationRate
    {
        /// <summary>
        /// Works like the spectral rate above, choosing the value for the target or standard
        /// interval.
        /// </summary>
        double ITemporalModulationRate.GetTemporalModulationRate(bool target) => GetValue(target);
    }
}
