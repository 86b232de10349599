/*
 * Supplies an integer harmonic count as a configurable property group.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    [PropertyGroupTitle("Harmonic Count")]
    public interface IHarmonicCount : IPropertyGroup
    {
        int GetCount();
    }
}
