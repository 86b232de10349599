// The target and masking tracks of the CRM pipes task (talker and callsign only, no grid choice).
using RALNOFEN.Parameters;

namespace Stimuli.SpatialRelease
{
    [PropertyGroupTitle("Target Track")]
    public interface ITargetPipesTrack : ICommonTargetTrack, IPropertyGroup
    {
    }

    [PropertyGroupTitle("Masking Track")]
    public interface IMaskingPipesTrack : ICommonMaskingTrack, IPropertyGroup
    {
    }
}
