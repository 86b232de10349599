using RALNOFEN.Parameters;
using System.Collections.Generic;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// This is used by SpatialRelease subtasks to determine the chosen number to be used in a spatial release track.
    /// </summary>
    [PropertyGroupTitle("Number Selection")]
    public interface INumberSelection : IPropertyGroup
    {
        /// <summary>
        /// SelectionNumber._1 has the value zero, so the enum's integer is one less than its label.
        /// </summary>
        SelectionNumber GetSelectionNumber();
        List<SelectionNumber> GetSelectionNumbers();
    }
}
