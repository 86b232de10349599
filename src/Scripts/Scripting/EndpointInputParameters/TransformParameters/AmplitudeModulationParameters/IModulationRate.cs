/*
 * Supplies a single modulation rate value as a property group.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.AmplitudeModulation
{
    [PropertyGroupTitle("Modulation Rate")]
    public interface IModulationRate : IPropertyGroup
    {
        double GetRate();
    }
}
