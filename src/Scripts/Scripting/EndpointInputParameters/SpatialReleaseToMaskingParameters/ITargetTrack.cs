using RALNOFEN.Parameters;
using System.Collections.Generic;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// Specifies a target track.  Includes common target parameters through <see cref="ICommonTargetTrack"/>.
    /// </summary>
    [PropertyGroupTitle("Target Track")]
    public interface ITargetTrack : ICommonTargetTrack, IPropertyGroup
    {
        /// <summary>
        /// Adds colour and number to the common target track, in both single and list forms.
        /// </summary>
        SelectionColor GetColor();
        SelectionNumber GetNumber();
        List<SelectionColor> GetColors();
        List<SelectionNumber> GetNumbers();
    }
}
