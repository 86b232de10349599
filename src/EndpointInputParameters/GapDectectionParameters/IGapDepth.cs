/*
 * Supplies the gap depth as a property group, with the value chosen per call by the target flag.
 */
using RALNOFEN.Parameters;

namespace Stimuli.GapDetection
{
    [PropertyGroupTitle("Gap Depth", "GapDepth"), PropertyGroupInfo("The depth of the gap. A larger value depth corresponds to lower amplitude signals in the gap region.")]
    public interface IGapDepth : IPropertyGroup
    {
        double GetDepth(bool target);
    }
}
