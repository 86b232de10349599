// The target tones' temporal coherence (fixed, roving) and protective decoherence of the multi-burst stimulus.
using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    /// <summary>
    /// A single coherence value in chords: default 4, range 1 to 10000.
    /// </summary>
    [IntFieldDisplay("Value", "Temporal Coherence", 4, 1, 10000, "chords")]
    public class FixedTargetToneCoherence : SimpleValueStore<int>, ITargetToneCoherence
    {
        /// <summary>
        /// Explicit implementation, reachable only through ITargetToneCoherence.
        /// </summary>
        int ITargetToneCoherence.GetTargetTemporalCoherence() => Value;
    }

    /// <summary>
    /// Defaults of 3 to 5 agree with a central value of 4 and a radius of 1. How IntValue is drawn
    /// from them is decided by RandomizingIntProperty.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 0, "GenFreq0123")]
    [IntFieldDisplay("LowerBound", "Temporal Coherence Lower Bound", 3, 1, 10000, "chords")]
    [IntFieldDisplay("UpperBound", "Temporal Coherence Upper Bound", 5, 1, 10000, "chords")]
    [IntFieldDisplay("CentralValue", "Temporal Coherence Central Value", 4, 1, 10000, "chords")]
    [IntFieldDisplay("RovingRadius", "Temporal Coherence Roving Radius", 1, 0, 10000, "chords")]
    public class RovingTargetToneCoherence : RandomizingIntProperty, ITargetToneCoherence
    {
        int ITargetToneCoherence.GetTargetTemporalCoherence() => IntValue;
    }

    /// <summary>
    /// Temporal decoherence defaults to 1 chord and spectral decoherence to 0 tones, each with a
    /// minimum of 0.
    /// </summary>
    [PropertyChoiceTitle("", "Fixed")]
    [EnumDropdownDisplay("DecoherencePattern", "Decoherence Pattern", 0, nameof(GetDecoherencePatternChoices))]
    [IntFieldDisplay(nameof(TemporalDecoherence), "Temporal Decoherence", 1, 0, 10000, "chords")]
    [IntFieldDisplay(nameof(SpectralDecoherence), "Spectral Decoherence", 0, 0, 10000, "tones")]
    public class FixedTargetProtectiveDecoherence : StimulusPropertyGroup, ITargetProtectiveDecoherence
    {
        [DisplayInputField(nameof(DecoherencePattern))]
        public DecoherencePattern DecoherencePattern { get; set; }

        [DisplayInputField(nameof(TemporalDecoherence))]
        public int TemporalDecoherence { get; set; }

        [DisplayInputField(nameof(SpectralDecoherence))]
        public int SpectralDecoherence { get; set; }

        /// <summary>
        /// Uses the masker's pattern list, so target and masker offer the same choices.
        /// </summary>
        public static List<ValueNamePair> GetDecoherencePatternChoices() => FixedMaskerProtectiveDecoherence.GetDecoherencePatternChoices();

        /// <summary>
        /// Explicit implementations that expose the three settings only through
        /// ITargetProtectiveDecoherence.
        /// </summary>
        DecoherencePattern ITargetProtectiveDecoherence.GetDecoherencePattern() => DecoherencePattern;
        int ITargetProtectiveDecoherence.GetTemporalDecoherence() => TemporalDecoherence;
        int ITargetProtectiveDecoherence.GetSpectralDecoherence() => SpectralDecoherence;
    }
}
