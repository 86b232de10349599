using RALNOFEN.Parameters;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// Defines a masking track containing a Number, Color, and optionally parameters defined in <see cref="ICommonMaskingTrack"/>.
    /// </summary>
    [PropertyGroupTitle("Masking Track")]
    public interface IMaskingTrack : ICommonMaskingTrack, IPropertyGroup
    {
        SelectionNumber GetNumber();
        /// <summary>
        /// The Generate methods take the track types that carry numbers and colours rather than the
        /// common ones.
        /// </summary>
        SelectionNumber GenerateNumber(ITargetTrack targetTrack, IMaskingTrack maskingTrack);
        SelectionColor GetColor();
        SelectionColor GenerateColor(ITargetTrack targetTrack, IMaskingTrack maskingTrack);
    }
}
