/*
 * Picks which single audio channel leads, under the Leading Channel title.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Clicks
{
    [PropertyGroupTitle("Leading Channel")]
    public interface ISingleClickPresentationOptions : IPropertyGroup
    {
        AudioChannel GetLeadingAudioChannel();
    }
}
