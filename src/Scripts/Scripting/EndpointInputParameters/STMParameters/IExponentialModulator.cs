using static RALNOFEN.Mathematics.Bessel;
using RALNOFEN.Parameters;

namespace Stimuli.STM
{
    /// <summary>
    /// A modulation envelope for the <see cref="ChiSTMAudioClip"/> that
    /// presents a symmetrical number of sidebands stepping exponentially away from the carrier.
    /// </summary>
    public interface IExponentialModulator : IModulationEnvelope, IPropertyGroup
    {
        /// <summary>
        /// Exposes a cache of Bessel values for reuse across sideband calculations.
        /// </summary>
        DoubleBesselCache BesselCache { get; }
    }
}
