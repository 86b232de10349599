/*
 * Stores a fixed leading channel chosen from a dropdown and returns it unchanged as the single
 * click's leading channel.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Clicks
{
    [PropertyChoiceTitle("Fixed", "")]
    [EnumDropdownDisplay("Value", "Leading Channel", 0, "AudioChannelLRPresentationNames")]
    public class FixedSingleClickPresentation
        : SimpleValueStore<AudioChannel>, ISingleClickPresentationOptions
    {
        AudioChannel ISingleClickPresentationOptions.GetLeadingAudioChannel()
        {
            // Value is returned as stored, with no randomizing or phase handling.
            return Value;
        }
    }
}
