/*
 * Supplies the duration of the interval between successive digits.
 */
using RALNOFEN.Parameters;

namespace Stimuli.DigitSequence
{
    [PropertyGroupTitle("InterDigit Interval Duration")]
    public interface IInterDigitInterval : IPropertyGroup
    {
        double GetDuration();
    }
}
