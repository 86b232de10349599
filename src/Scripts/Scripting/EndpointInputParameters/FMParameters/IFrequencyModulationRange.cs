/*
 * Supplies the frequency modulation range, chosen per call by the target flag.
 */
using RALNOFEN.Parameters;

namespace Stimuli.FM
{
    [PropertyGroupTitle("Frequency Modulation Range", "FMRange")]
    public interface IFrequencyModulationRange : IPropertyGroup
    {
        double GetFrequencyModulationRange(bool target);
    }
}
