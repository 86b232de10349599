/*
 * Property group returning the stimulus duration separately for target and non-target.
 */
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyGroupTitle("Stimulus Duration", "")]
    public interface ISimulusDuration : IPropertyGroup
    {
        double GetStimulusDuration(bool target);
    }
}
