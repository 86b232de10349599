/*
 * Property group giving a stimulus level, or separate left and right levels when the stimulus is
 * dichotic.
 */
using RALNOFEN.Parameters;
using LightJson;

namespace Stimuli
{
    [PropertyGroupTitle("Stimulus Level", "")]
    public interface IStimulusLevel : IPropertyGroup
    {
        double GetStimulusLevel();
        bool IsDichotic();
        (double Left, double Right) GetStimulusLevels();
    }
}
