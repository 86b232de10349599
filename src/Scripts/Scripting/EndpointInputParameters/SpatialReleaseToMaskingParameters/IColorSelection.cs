/*
 * Offers either a single SelectionColor or a list of them under the Color Selection title.
 */
using RALNOFEN.Parameters;
using System.Collections.Generic;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// Deprecated.
    /// </summary>
    [PropertyGroupTitle("Color Selection")]
    public interface IColorSelection : IPropertyGroup
    {
        SelectionColor GetSelectionColor();
        List<SelectionColor> GetSelectionColors();
    }
}
