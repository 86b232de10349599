using RALNOFEN.Parameters;
using System.Collections.Generic;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// Specifies the behaviors for the selection of Callsigns in the SpatialRelease tasks.
    /// </summary>
    [PropertyGroupTitle("Callsign Selection")]
    public interface ICallsignSelection : IPropertyGroup
    {
        /// <summary>
        /// Returns a single callsign; maskers use IMaskerCallsignSelection to pick a contrasting
        /// one.
        /// </summary>
        Callsign GetCallsign();
        List<Callsign> GetCallsigns();
    }
}
