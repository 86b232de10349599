/*
 * Supplies one chosen callsign through ICallsignSelection. GetCallsign returns the Callsign
 * property and GetCallsigns wraps it in a one-item list, so the set and the pick always agree.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Fixed Callsign", "")]
    [EnumDropdownDisplay("Callsign", "Callsign", 0, "GetCallsigns")]
    public class FixedCallsign : StimulusPropertyGroup, ICallsignSelection
    {
        [DisplayInputField("Callsign")]
        public Callsign Callsign { get; set; }

        Callsign ICallsignSelection.GetCallsign()
        {
            return Callsign;
        }
        
        List<Callsign> ICallsignSelection.GetCallsigns()
        {
            return new List<Callsign> { Callsign };
        }

        /// <summary>
        /// The EnumDropdownDisplay attribute names this method. It yields one value/name pair per
        /// callsign from Charlie up to but not including MAX. Each pair uses the enum's int as the
        /// value and its English clean string as the label.
        /// </summary>
        public static List<ValueNamePair> GetCallsigns()
        {
            var list = new List<ValueNamePair>();
            for (var callsign = Callsign.Charlie; callsign < Callsign.MAX; callsign++)
            {
                list.Add(new ValueNamePair((int)callsign, callsign.ToCleanString(TalkerLanguage.English)));
            }
            return list;
        }
    }
}
