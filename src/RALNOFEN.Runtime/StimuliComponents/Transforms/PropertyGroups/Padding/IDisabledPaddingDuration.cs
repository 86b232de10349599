using RALNOFEN.Parameters;
using RALNOFEN.Mathematics.Staircases;
using RALNOFEN.Parameters.Randomized.Staircases;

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
