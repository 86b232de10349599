/*
 * Derives a two-value range from a given center frequency.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    [PropertyGroupTitle("Bandwidth")]
    public interface IBandwidth : IPropertyGroup
    {
        (double, double) GetRange(double centerFreq);
    }
}
