/*
 * Supplies how many digits are used, as an integer property group.
 */
using RALNOFEN.Parameters;

namespace Stimuli.DigitSequence
{
    [PropertyGroupTitle("Digit Count")]
    public interface IDigitCount : IPropertyGroup
    {
        int GetDigitCount();
    }
}
