/*
 * Offers two tone-count sources behind IChordToneCount, with display attributes defining their
 * editable fields, labels and units. The fixed store hands the target flag to GetValue, which sits
 * alongside fields named Value and StandardValue. The roving property returns its current
 * IntValue.
 */
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    [IntFieldDisplay("Value", "Tone Count", 15, 1, 10000, "tones")]
    [IntFieldDisplay(
        "StandardValue", "Standard Tone Count",
        15, 1, 10000, "tones")]
    public class FixedChordToneCount: SimpleIntValueStore, IChordToneCount
    {
        /// <summary>
        /// The target flag goes straight to GetValue, which chooses between the configured tone
        /// counts.
        /// </summary>
        int IChordToneCount.GetChordToneCount(bool target) => GetValue(target);
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 0, "GenFreq0123")]
    [IntFieldDisplay(
        nameof(RovingChordToneCount.LowerBound), "Tone Count Lower Bound",
        15, 1, 10000, "tones")]
    [IntFieldDisplay(
        nameof(RovingChordToneCount.UpperBound), "Tone Count Upper Bound",
        20, 1, 10000, "tones")]
    [IntFieldDisplay(
        nameof(RovingChordToneCount.CentralValue), "Tone Count Central Value",
        18, 1, 10000, "tones")]
    [IntFieldDisplay(
        nameof(RovingChordToneCount.RovingRadius), "Tone Count Roving Radius",
        2, 0, 10000, "tones")]
    public class RovingChordToneCount : RandomizingIntProperty, IChordToneCount
    {
        /// <summary>
        /// The target flag is ignored, so target and standard chords get the same current IntValue.
        /// </summary>
        int IChordToneCount.GetChordToneCount(bool target) => IntValue;
    }
}
