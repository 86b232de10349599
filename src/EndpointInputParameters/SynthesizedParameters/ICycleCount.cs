/*
 * Supplies a cycle count plus a flag saying whether cycles are bounded.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    [PropertyGroupTitle("Cycle Count")]
    public interface ICycleCount : IPropertyGroup
    {
        int GetCycleCount();
        bool GetCyclesBounded();
    }
}
