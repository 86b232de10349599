/*
 * Supplies a single padding duration value as a configurable property group.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    [PropertyGroupTitle("Padding Duration")]
    public interface IPaddingDuration : IPropertyGroup
    {
        double GetDuration();
    }
}
