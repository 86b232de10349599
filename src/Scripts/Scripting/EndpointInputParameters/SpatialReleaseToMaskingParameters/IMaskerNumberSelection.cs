using RALNOFEN.Parameters;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// Specifies how to generate a contrasting Number for masker tracks, if appropriate.
    /// </summary>
    [PropertyGroupTitle("Number Selection")]
    public interface IMaskerNumberSelection : IPropertyGroup
    {
        /// <summary>
        /// Takes the full track types because only those carry numbers.
        /// </summary>
        SelectionNumber GenerateNumber(ITargetTrack targetTrack, IMaskingTrack maskingTrack);
        SelectionNumber GetNumber();
    }
}
