/*
 * Exposes an interaural time difference that is roved at random within configured bounds. It is
 * returned through IInterAuralDelay in seconds.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Clicks
{
    [DoubleFieldDisplay("LowerBound", "ITD Lower Bound", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("UpperBound", "ITD Upper Bound", 20, 0, 10000, "ms")]
    [DoubleFieldDisplay("CentralValue", "ITD Central Value", 10, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadius", "ITD Roving Radius", 10, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "ITD Roving Radial Factor", 2, 1, 100000, "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq123")]
    public class RovingInterAuralDelay
        : RandomizingDoubleProperty, IInterAuralDelay
    {
        double IInterAuralDelay.GetDelay(bool target)
        {
            // The target flag is ignored. The current roved millisecond value is scaled to
            // seconds, so 10 becomes 0.01.
            return 0.001 * DoubleValue;
        }
    }
}
