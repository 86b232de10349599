/*
 * Maps a starting frequency, target flag and glide direction to the glide's final frequency.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Glide
{
    [PropertyGroupTitle("Frequency Change")]
    public interface IFrequencyChange : IPropertyGroup
    {
        double GetFinalFrequency(double frequency, bool target, GlideDirection direction);
    }
}
