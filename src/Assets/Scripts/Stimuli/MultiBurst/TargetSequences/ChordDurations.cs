/*
 * Supplies chord durations for IChordDuration, entered in milliseconds and returned in seconds,
 * plus a duration limit taken from the configured fields. The fixed store passes the target flag
 * to GetValue; the roving property returns its current value.
 */
using System;
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    [DoubleFieldDisplay("Value", "Chord Duration", 50, 0, 10000, "ms")]
    [DoubleFieldDisplay(
        "StandardValue", "Standard Chord Duration", 50,
        0, 10000, "ms")]
    public class FixedChordDuration : SimpleDoubleValueStore, IChordDuration
    {
        /// <summary>
        /// Milliseconds to seconds: 50 ms becomes 0.05.
        /// </summary>
        double IChordDuration.GetChordDuration(bool target) => 0.001 * GetValue(target);
        /// <summary>
        /// The limit is the larger of Value and Standard, so 40 and 60 ms give 0.06.
        /// </summary>
        double IChordDuration.GetChordDurationLimit() => 0.001 * Math.Max(Value, Standard);
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 0, "GenFreq0123")]
    [DoubleFieldDisplay(
        nameof(RovingChordDuration.LowerBound), "Chord Duration Lower Bound",
        40, 0, 10000, "ms")]
    [DoubleFieldDisplay(
        nameof(RovingChordDuration.UpperBound), "Chord Duration Upper Bound",
        60, 0, 10000, "ms")]
    [DoubleFieldDisplay(
        nameof(RovingChordDuration.CentralValue), "Chord Duration Central Value",
        50, 0, 10000, "ms")]
    [DoubleFieldDisplay(
        nameof(RovingChordDuration.RovingRadius), "Chord Duration Roving Radius",
        10, 0, 10000, "ms")]
    [DoubleFieldDisplay(
        nameof(RovingChordDuration.RovingRadialFactor), "Chord Duration Roving Radial Factor",
        2, 1, 100000, "")]
    public class RovingChordDuration : RandomizingDoubleProperty, IChordDuration
    {
        /// <summary>
        /// The current roving value is also scaled from ms to seconds, and the target flag is
        /// ignored.
        /// </summary>
        double IChordDuration.GetChordDuration(bool target) => 0.001 * DoubleValue;
        /// <summary>
        /// The limit reads UpperBound, not the current DoubleValue.
        /// </summary>
        double IChordDuration.GetChordDurationLimit() => 0.001 * UpperBound;
    }
}
