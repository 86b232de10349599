/*
 * Supplies a single frequency value, independent of any target flag.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    [PropertyGroupTitle("Frequency")]
    public interface IFrequency : IPropertyGroup
    {
        double GetFrequency();
    }
}
