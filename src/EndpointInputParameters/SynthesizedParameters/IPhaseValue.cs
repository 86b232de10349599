/*
 * Supplies a single phase value as a configurable property group.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    [PropertyGroupTitle("Phase")]
    public interface IPhaseValue : IPropertyGroup
    {
        double GetPhase();
    }
}
