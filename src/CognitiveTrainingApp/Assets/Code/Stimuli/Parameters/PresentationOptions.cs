/*
 * Property group whose only presentation setting is the output audio channel.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using LightJson;

namespace Stimuli
{
    [PropertyGroupTitle("Presentation", "")]
    public interface IPresentationOptions : IPropertyGroup
    {
        AudioChannel GetAudioChannel();
    }
}
