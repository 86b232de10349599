/*
 * Supplies the delay between clicks, selected by the target flag.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Clicks
{
    [PropertyGroupTitle("InterClick Delay")]
    public interface IInterClickDelay : IPropertyGroup
    {
        double GetDelay(bool target);
    }
}
