using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using System.Collections.Generic;

namespace Stimuli.STM
{
    /// <summary>
    /// Defines an envelope for a single carrier Tone in STM.
    /// </summary>
    [PropertyGroupTitle("Modulation Envelope")]
    public interface IModulationEnvelope : IPropertyGroup
    {
        double GetModulationDepth(bool target);
        /// <summary>
        /// Produces the sideband tones for one carrier. The caller supplies sideBandCache and may
        /// reuse it across carriers.
        /// </summary>
        IEnumerable<ComplexCarrierTone> GetSideBands(double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase);
    }
}
