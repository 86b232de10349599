/*
 * Property group naming which audio channel leads.
 */
using LightJson;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyGroupTitle("Leading Ear", "")]
    public interface ILeadingEar : IPropertyGroup
    {
        AudioChannel Channel();
    }
}
