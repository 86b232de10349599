/*
 * Supplies the ramp function applied to the start and end of the stimulus, plus the duration of
 * its skirt.
 */
using RALNOFEN.Audio.Windowing;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    [PropertyGroupTitle("Windowing Function"), PropertyGroupInfo("The ramping function applied to the beginning and end of the stimulus.")]
    public interface IWindowingFunction : IPropertyGroup
    {
        Function GetWindowingFunction();
        double GetWindowSkirtDuration();
    }
}
