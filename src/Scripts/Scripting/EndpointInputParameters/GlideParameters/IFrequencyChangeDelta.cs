/*
 * Supplies the additive frequency change for a glide, chosen by the target flag.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Glide
{
    [PropertyGroupTitle("Frequency Change (Delta)", "FrequencyChangeDelta")]
    public interface IFrequencyChangeDelta : IPropertyGroup
    {
        double GetFrequencyChangeDelta(bool target);
    }
}
