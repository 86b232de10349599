/*
 * Supplies the duration of the interval before the stimulus starts.
 */
using RALNOFEN.Parameters;

namespace Stimuli.OpenInterval
{
    [PropertyGroupTitle("PreStimulus Interval")]
    public interface IPreStimulusInterval : IPropertyGroup
    {
        double GetDuration();
    }
}
