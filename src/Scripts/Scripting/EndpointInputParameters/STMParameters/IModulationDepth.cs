using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using System.Collections.Generic;

namespace Stimuli.STM
{
    /// <summary>
    /// A common modulation depth specification used in STM.  As this depth follows an ideal modulation envelope, such
    /// as <see cref="FixedModulator"/>, each successive composite <see cref="Component"/> is unique for the
    /// given modulation depth.  Analytically, this depth is expressed in cycles per octave, though typically
    /// you determine your desired modulation depth by applying <see cref="FixedModulator.CyclesToDepth(double)"/>.
    /// </summary>
    [PropertyGroupTitle("Modulation Depth")]
    public interface IModulationDepth : IPropertyGroup
    {
        /// <summary>
        /// Declares the same members as IModulationEnvelope without inheriting from it.
        /// </summary>
        double GetModulationDepth(bool target);
        /// <summary>
        /// The caller passes in sideBandCache, so results can be shared between calls. The depth is
        /// usually produced with FixedModulator.CyclesToDepth.
        /// </summary>
        IEnumerable<ComplexCarrierTone> GetSideBands(double modulationDepth, ComplexCarrierTone tone, Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase);
    }
}
