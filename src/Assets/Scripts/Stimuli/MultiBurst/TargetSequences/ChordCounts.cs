/*
 * Offers two chord-count sources behind IChordCount. Each is tagged with display attributes that
 * define its editable fields, labels and units. The fixed store hands the target flag to GetValue,
 * which works alongside fields named Value and StandardValue. The roving property returns its
 * current IntValue.
 */
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    [IntFieldDisplay("Value", "Chord Count", 40, 1, 10000, "chords")]
    [IntFieldDisplay(
        "StandardValue", "Standard Chord Count", 40, 1, 10000,
        "chords")]
    public class FixedChordCount : SimpleIntValueStore, IChordCount
    {
        /// <summary>
        /// The target flag goes straight to GetValue, which chooses between the configured counts.
        /// </summary>
        int IChordCount.GetChordCount(bool target) => GetValue(target);
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [IntFieldDisplay(
        nameof(RovingChordCount.LowerBound), "Chord Count Lower Bound", 30,
        1, 10000, "chords")]
    [IntFieldDisplay(
        nameof(RovingChordCount.UpperBound), "Chord Count Upper Bound", 50,
        1, 10000, "chords")]
    [IntFieldDisplay(
        nameof(RovingChordCount.CentralValue), "Chord Count Central Value",
        40, 1, 10000, "chords")]
    [IntFieldDisplay(
        nameof(RovingChordCount.RovingRadius), "Chord Count Roving Radius",
        10, 0, 10000, "chords")]
    public class RovingChordCount : RandomizingIntProperty, IChordCount
    {
        /// <summary>
        /// The target flag is ignored, so target and standard chords get the same current IntValue.
        /// </summary>
        int IChordCount.GetChordCount(bool target) => IntValue;
    }
}
