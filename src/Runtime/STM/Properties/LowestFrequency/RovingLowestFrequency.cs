/*
 * Exposes a roved lowest carrier frequency in Hz. The attributes declare the edited fields with
 * their defaults: bounds 200 to 300, central value 200, radius 50, radial factor 2 and a
 * generation frequency. The interface getter returns the inherited randomizing double's current
 * value.
 */
using RALNOFEN.Audio.Synthesis;
using RALNOFEN.Parameters;
namespace Stimuli.STM
{
    [DoubleFieldDisplay("LowerBound", "Lowest Frequency Lower Bound", 200, 1, 100000, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Lowest Frequency Upper Bound", 300, 1, 100000, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Lowest Frequency Central Value", 200, 1, 100000, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Lowest Frequency Roving Radius", 50, 0, 100000, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Lowest Frequency Roving Radial Factor", 2, 1, 100000, "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    public class RovingLowestFrequency : RandomizingDoubleProperty, ILowestFrequency
    {
        /// <summary>
        /// The target flag is ignored, so the target and standard intervals both get the same drawn
        /// value.
        /// </summary>
        double ILowestFrequency.GetLowestFrequency(bool target)
        {
            var result = this.DoubleValue;
            return result;
        }
    }
}
