/*
 * Supplies the softer-ear level from a RandomizingDoubleProperty, returning DoubleValue and
 * ignoring the target level. The display defaults set generation per trial, bounds of 47 to 53 dB,
 * a central value of 50 dB and a roving radius of 3 dB.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationFrequency.PerTrial, "GenFreq023")]
    [DoubleFieldDisplay("LowerBound", "Softer Tone Lower Bound", 47, -100, 200, "dB")]
    [DoubleFieldDisplay("UpperBound", "Softer Tone Level Upper Bound", 53, -100, 200, "dB")]
    [DoubleFieldDisplay("CentralValue", "Softer Tone Level Central Value", 50, -100, 200, "dB")]
    [DoubleFieldDisplay("RovingRadius", "Softer Tone Level Roving Radius", 3, 0, 200, "dB")]
    [DoubleFieldDisplay("RovingRadialFactor", "Softer Tone Level Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingSofterEarLevel : RandomizingDoubleProperty, ISofterEarLevel
    {
        double ISofterEarLevel.GetLevel(double targetLevel)
        {
            return DoubleValue;
        }
    }
}
