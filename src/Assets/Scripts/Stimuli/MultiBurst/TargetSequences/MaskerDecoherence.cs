/*
 * Holds a fixed masker decoherence setting: a pattern plus temporal (chords) and spectral (tones)
 * amounts. These are bound to display fields and returned unchanged through IMaskerDecoherence.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    /// <summary>
    /// The dropdown takes its choices from the static method named here through nameof, so renaming
    /// that method keeps the link.
    /// </summary>
    [PropertyChoiceTitle("", "Fixed")]
    [EnumDropdownDisplay("DecoherencePattern", "Decoherence Pattern", 0,
        nameof(FixedMaskerProtectiveDecoherence.GetDecoherencePatternChoices))]
    [IntFieldDisplay(
        nameof(FixedMaskerProtectiveDecoherence.TemporalDecoherence), "Temporal Decoherence", 1, 0, 10000, "chords")]
    [IntFieldDisplay(
        nameof(FixedMaskerProtectiveDecoherence.SpectralDecoherence), "Spectral Decoherence", 0, 0, 10000, "tones")]
    public class FixedMaskerProtectiveDecoherence : StimulusPropertyGroup, IMaskerDecoherence
    {
        [DisplayInputField(nameof(DecoherencePattern))]
        public DecoherencePattern DecoherencePattern { get; set; }

        [DisplayInputField(nameof(TemporalDecoherence))]
        public int TemporalDecoherence { get; set; }

        [DisplayInputField(nameof(SpectralDecoherence))]
        public int SpectralDecoherence { get; set; }

        /// <summary>
        /// Restricts the dropdown to Rectangular and Diminishing, each stored as its integer value
        /// with its display name. A pattern added to the enumeration shows up only if it is also
        /// listed here.
        /// </summary>
        public static List<ValueNamePair> GetDecoherencePatternChoices() => new List<ValueNamePair>
        {
            new ValueNamePair((int) DecoherencePattern.Rectangular,
                DecoherencePattern.Rectangular.ToDisplayName()),
            new ValueNamePair((int) DecoherencePattern.Diminishing,
                DecoherencePattern.Diminishing.ToDisplayName())
        };

        /// <summary>
        /// Plain pass-through of the three bound fields.
        /// </summary>
        DecoherencePattern IMaskerDecoherence.GetDecoherencePattern() => DecoherencePattern;
        int IMaskerDecoherence.GetTemporalDecoherence() => TemporalDecoherence;
        int IMaskerDecoherence.GetSpectralDecoherence() => SpectralDecoherence;
    }
}
