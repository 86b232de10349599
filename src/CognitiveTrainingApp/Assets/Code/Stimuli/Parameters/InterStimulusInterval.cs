/*
 * Property group returning the pause between stimuli as a single duration.
 */
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyGroupTitle("InterStimulus Duration", "")]
    public interface IInterStimulusDuration : IPropertyGroup
    {
        double GetDuration();
    }
}
