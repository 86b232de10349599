/*
 * Supplies the frequency modulation rate, chosen per call by the target flag.
 */
using RALNOFEN.Parameters;

namespace Stimuli.FM
{
    [PropertyGroupTitle("Frequency Modulation Rate", "FMRate")]
    public interface IFrequencyModulationRate : IPropertyGroup
    {
        double GetFrequencyModulationRate(bool target);
    }
}
