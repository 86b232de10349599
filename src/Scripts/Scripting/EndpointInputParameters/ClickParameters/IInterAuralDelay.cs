/*
 * Supplies the interaural time delay, selected by the target flag.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Clicks
{
    [PropertyGroupTitle("InterAural Time Delay")]
    public interface IInterAuralDelay : IPropertyGroup
    {
        double GetDelay(bool target);
    }
}
