/*
 * Supplies a single pulse duration value as a property group.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    [PropertyGroupTitle("Pulse Duration")]
    public interface IPulseDuration : IPropertyGroup
    {
        double GetPulseDuration();
    }
}
