/*
 * Supplies the interval between chords for IInterChordInterval, entered in milliseconds and
 * returned in seconds, together with a limit. The fixed store uses its Value for both; the roving
 * property draws the interval from DoubleValue and the limit from UpperBound.
 */
using RALNOFEN.Parameters;

// ReSharper disable once CheckNamespace
namespace Stimuli.MultiBurst
{
    [DoubleFieldDisplay("Value", "InterChord Interval", 0, -10000, 10000, "ms")]
    public class FixedInterChordInterval : SimpleValueStore<double>, IInterChordInterval
    {
        double IInterChordInterval.GetInterChordInterval() => 0.001 * Value;
        /// <summary>
        /// For a fixed interval the limit equals the value, so 5 ms gives 0.005 for both.
        /// </summary>
        double IInterChordInterval.GetInterChordIntervalLimit() => 0.001 * Value;
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 0, "GenFreq0123")]
    [DoubleFieldDisplay(
        nameof(RovingInterChordInterval.LowerBound), "Interval Lower Bound", 0, -10000, 10000, "ms")]
    [DoubleFieldDisplay(
        nameof(RovingInterChordInterval.UpperBound), "Interval Upper Bound", 10, -10000, 10000, "ms")]
    [DoubleFieldDisplay(
        nameof(RovingInterChordInterval.CentralValue), "Interval Central Value", 5, -10000, 10000, "ms")]
    [DoubleFieldDisplay(
        nameof(RovingInterChordInterval.RovingRadius), "Interval Roving Radius", 5, -10000, 10000, "ms")]
    [DoubleFieldDisplay(
        nameof(RovingInterChordInterval.RovingRadialFactor), "Interval Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingInterChordInterval : RandomizingDoubleProperty, IInterChordInterval
    {
        double IInterChordInterval.GetInterChordInterval() => 0.001 * DoubleValue;
        /// <summary>
        /// The limit reads UpperBound, not the current DoubleValue.
        /// </summary>
        double IInterChordInterval.GetInterChordIntervalLimit() => 0.001 * UpperBound;

    }
}
