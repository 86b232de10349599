/*
 * Supplies one chosen selection color through IColorSelection. GetSelectionColor returns the
 * SelectionColor property and GetSelectionColors wraps it in a one-item list, so the list and the
 * single color always agree.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Fixed Color", "")]
    [EnumDropdownDisplay("SelectionColor", "Color", 0, "GetColors")]
    public class FixedColorSelection : StimulusPropertyGroup, IColorSelection
    {
        [DisplayInputField("SelectionColor")]
        public SelectionColor SelectionColor { get; set; }

        SelectionColor IColorSelection.GetSelectionColor()
        {
            return SelectionColor;
        }
        
        List<SelectionColor> IColorSelection.GetSelectionColors()
        {
            return new List<SelectionColor> { SelectionColor };
        }

        /// <summary>
        /// The EnumDropdownDisplay attribute names this method. It lists each color from Blue up to
        /// but not including MAX as a value/name pair, with the enum's int as the value and its
        /// clean string as the label, so MAX itself is never offered.
        /// </summary>
        public static List<ValueNamePair> GetColors()
        {
            var list = new List<ValueNamePair>();
            for (var color = SelectionColor.Blue; color < SelectionColor.MAX; color++)
            {
                list.Add(new ValueNamePair((int)color, color.ToCleanString()));
            }
            return list;
        }
    }
}
