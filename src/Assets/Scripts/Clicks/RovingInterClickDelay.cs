/*
 * Exposes a delay between clicks that is roved at random within configured bounds. It is returned
 * through IInterClickDelay in seconds.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Clicks
{
    [DoubleFieldDisplay("LowerBound", "InterClick Delay Lower Bound", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("UpperBound", "InterClick Delay Upper Bound", 20, 0, 10000, "ms")]
    [DoubleFieldDisplay("CentralValue", "InterClick Delay Central Value", 10, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadius", "InterClick Delay Roving Radius", 10, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "InterClick Delay Roving Radial Factor", 2, 1, 100000, "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq123")]
    public class RovingInterClickDelay
        : RandomizingDoubleProperty, IInterClickDelay
    {
        double IInterClickDelay.GetDelay(bool target)
        {
            // The target flag is ignored. The roved value in milliseconds is multiplied by 0.001,
            // so 10 becomes 0.01.
            return 0.001 * DoubleValue;
        }
    }
}
