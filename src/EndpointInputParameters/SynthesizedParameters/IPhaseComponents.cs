using RALNOFEN.Parameters;
using System.Collections.Generic;

namespace Stimuli.Synthesized
{
    /// <summary>
    /// Specifies how sine component starting phase is generated. This can follow a 
    /// linear or random pattern.
    /// </summary>
    [PropertyGroupTitle("Component Phases"), PropertyGroupInfo("Specifies how starting phase is generated for components.")]
    public interface IPhaseComponents : IPropertyGroup
    {
        /// <summary>
        /// Phases are derived from the frequencies passed in, following either a linear or a random
        /// pattern.
        /// </summary>
        IEnumerable<double> GetPhases(IEnumerable<double> frequencies);
    }
}
