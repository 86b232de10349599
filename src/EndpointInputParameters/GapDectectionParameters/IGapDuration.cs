/*
 * Supplies the gap duration per target flag, plus a maximum duration that takes no flag.
 */
using RALNOFEN.Parameters;

namespace Stimuli.GapDetection
{
    [PropertyGroupTitle("Gap Duration", "GapDuration")]
    public interface IGapDuration : IPropertyGroup
    {
        double GetDuration(bool target);
        double GetMaxDuration();
    }
}
