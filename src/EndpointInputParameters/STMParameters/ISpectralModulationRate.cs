/*
 * Supplies the spectral modulation rate as a property group, selected by the target flag.
 */
using RALNOFEN.Parameters;

namespace Stimuli.STM
{
    [PropertyGroupTitle("Spectral Modulation Rate")]
    public interface ISpectralModulationRate : IPropertyGroup
    {
        double GetSpectralModulationRate(bool target);
    }
}
