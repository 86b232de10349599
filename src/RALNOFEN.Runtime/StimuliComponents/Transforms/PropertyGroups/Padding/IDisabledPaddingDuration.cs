/*
 * Reports a padding duration of 0.0 seconds for that side.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    [PropertyChoiceTitle("Disabled")]
    public class DisabledPaddingDuration : StimulusPropertyGroup, IPaddingDuration
    {
        double IPaddingDuration.GetDuration()
        {
            return 0.0;
        }
    }
}
