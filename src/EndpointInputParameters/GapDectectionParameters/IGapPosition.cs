/*
 * Supplies the temporal offset of the gap, chosen by the target flag; the attribute text above
 * defines its sign convention.
 */
using RALNOFEN.Parameters;

namespace Stimuli.GapDetection
{
    [PropertyGroupTitle("Gap Position", "GapPosition"), PropertyGroupInfo("The temporal offset of the middle of the gap relative to the middle of the stimulus. Positive values delay the onset of the gap, moving it later in the stimulus.")]
    public interface IGapPosition : IPropertyGroup
    {
        double GetOffset(bool target);
    }
}
