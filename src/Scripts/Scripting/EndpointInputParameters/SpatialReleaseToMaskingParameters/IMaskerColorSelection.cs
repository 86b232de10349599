/*
 * Derives a masker color from a target track and a masking track, and also exposes a color
 * directly.
 */
using RALNOFEN.Parameters;

namespace Stimuli.SpatialRelease
{
    [PropertyGroupTitle("Color Selection")]
    public interface IMaskerColorSelection : IPropertyGroup
    {
        SelectionColor GenerateColor(ITargetTrack targetTrack, IMaskingTrack maskingTrack);
        SelectionColor GetColor();
    }
}
