/*
 * Supplies the temporal modulation rate as a property group, selected by the target flag.
 */
using RALNOFEN.Parameters;

namespace Stimuli.STM
{
    [PropertyGroupTitle("Temporal Modulation Rate")]
    public interface ITemporalModulationRate : IPropertyGroup
    {
        double GetTemporalModulationRate(bool target);
    }
}
