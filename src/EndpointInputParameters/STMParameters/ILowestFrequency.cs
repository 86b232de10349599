/*
 * Supplies the lowest frequency, with the value chosen by the target flag.
 */
using RALNOFEN.Parameters;

namespace Stimuli.STM
{
    [PropertyGroupTitle("Lowest Frequency")]
    public interface ILowestFrequency : IPropertyGroup
    {
        double GetLowestFrequency(bool target);
    }
}
