/*
 * Picks the primary and secondary audio channels used when presenting a pair of clicks.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Clicks
{
    [PropertyGroupTitle("Channel Options")]
    public interface IDoubleClickPresentationOptions : IPropertyGroup
    {
        AudioChannel GetPrimaryAudioChannel();
        AudioChannel GetSecondaryAudioChannel();
    }
}
