/*
 * Supplies the frequency change factor for a glide, chosen by the target flag.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Glide
{
    [PropertyGroupTitle("Frequency Change Factor", "FrequencyChangeFactor")]
    public interface IFrequencyChangeFactor : IPropertyGroup
    {
        double GetFrequencyChangeFactor(bool target);
    }
}
