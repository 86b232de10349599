/*
 * Supplies masker temporal coherence for IMaskerCoherence, counted in chords. The fixed store
 * returns its Value and the roving property its current IntValue.
 */
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    /// <summary>
    /// The blank line below doesn't detach this attribute; it still applies to
    /// FixedMaskerCoherence.
    /// </summary>
    [IntFieldDisplay("Value", "Temporal Coherence", 1, 1, 10000, "chords")]

    public class FixedMaskerCoherence : SimpleValueStore<int>, IMaskerCoherence
    {
        int IMaskerCoherence.GetMaskerTemporalCoherence() => Value;
    }
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 0, "GenFreq0123")]
    [IntFieldDisplay(
        nameof(RovingMaskerCoherence.LowerBound), "Temporal Coherence Lower Bound", 1,
        1, 10000, "chords")]
    [IntFieldDisplay(
        nameof(RovingMaskerCoherence.UpperBound), "Temporal Coherence Upper Bound", 3,
        1, 10000, "chords")]
    [IntFieldDisplay(
        nameof(RovingMaskerCoherence.CentralValue), "Temporal Coherence Central Value",
        2, 1, 10000, "chords")]
    [IntFieldDisplay(
        nameof(RovingMaskerCoherence.RovingRadius), "Temporal Coherence Roving Radius",
        1, 0, 10000, "chords")]
    public class RovingMaskerCoherence : RandomizingIntProperty, IMaskerCoherence
    {
        /// <summary>
        /// No unit conversion is needed, because the value is already a chord count.
        /// </summary>
        int IMaskerCoherence.GetMaskerTemporalCoherence() => IntValue;
    }
}
