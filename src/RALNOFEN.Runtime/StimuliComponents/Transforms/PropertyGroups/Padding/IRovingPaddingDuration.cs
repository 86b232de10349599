/*
 * Takes a padding duration from a RandomizingDoubleProperty in milliseconds and returns it in
 * seconds. The display defaults set generation per trial and a range of 300 to 700 ms around 500
 * ms, so a value of 700 becomes 0.7.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationFrequency.PerTrial, "GenFreq023")]
    [DoubleFieldDisplay("LowerBound", "Duration Lower Bound", 300, 0, 10000, "ms")]
    [DoubleFieldDisplay("UpperBound", "Duration Upper Bound", 700, 0, 10000, "ms")]
    [DoubleFieldDisplay("CentralValue", "Duration Central Value", 500, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Duration Roving Radius", 200, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Duration Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingPaddingDuration : RandomizingDoubleProperty, IPaddingDuration
    {
        double IPaddingDuration.GetDuration()
        {
            return 0.001 * DoubleValue;
        }
    }
}
