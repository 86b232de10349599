/*
 * Supplies STM component layout: a spacing kind from ChiSTMAudioClip, a frequency spacing value,
 * and a bandwidth.
 */
using RALNOFEN.Audio.Synthesis;
using RALNOFEN.Parameters;

namespace Stimuli.STM
{
    [PropertyGroupTitle("Component Distribution")]
    public interface IComponentDistribution : IPropertyGroup
    {
        ChiSTMAudioClip.ComponentSpacing GetComponentSpacing();
        double GetFrequencySpacing();
        double GetBandwidth();
    }
}
