/*
 * Exposes a click duration that is roved at random inside configured millisecond bounds, through
 * IClickDuration. The current roved value and the upper bound are both returned in seconds.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Clicks
{
    [DoubleFieldDisplay("LowerBound", "Click Duration Lower Bound", 2, 0, 10000, "ms")]
    [DoubleFieldDisplay("UpperBound", "Click Duration Upper Bound", 6, 0, 10000, "ms")]
    [DoubleFieldDisplay("CentralValue", "Click Duration Central Value", 4, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Click Duration Roving Radius", 2, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Click Duration Roving Radial Factor", 2, 1, 100000, "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq0123")]
    public class RovingClickDuration
        : RandomizingDoubleProperty, IClickDuration
    {
        double IClickDuration.GetDuration(bool target)
        {
            // The target flag is not used. The current roved DoubleValue is scaled from
            // milliseconds to seconds, so 4 becomes 0.004.
            return 0.001 * DoubleValue;
        }

        double IClickDuration.GetMaxDuration()
        {
            // This reports the upper bound rather than the current draw, so callers get the
            // largest duration roving can reach. For example, 6 gives 0.006.
            return 0.001 * UpperBound;
        }
    }
}
