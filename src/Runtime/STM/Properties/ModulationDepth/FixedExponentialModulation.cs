/*
 * Holds one fixed modulation depth in decibels and renders exponential sidebands from it, using a
 * per-thread Bessel cache that the shared extension method reads.
 */
using RALNOFEN.Parameters;
using System.Threading;
using System.Collections.Generic;
using RALNOFEN.Audio;
using static RALNOFEN.Mathematics.Bessel;
namespace Stimuli.STM
{
    [PropertyChoiceTitle("Exponential")]
    [DoubleFieldDisplay("Value", "Modulation Depth", 10, 0, 100, "dB")]
    [DoubleFieldDisplay("StandardValue", "Standard Modulation Depth", 10, 0, 100, "dB")]
    public class FixedExponentialModulation : SimpleDoubleValueStore, IExponentialModulator
    {
        private ThreadLocal<DoubleBesselCache> _besselCache =
            new ThreadLocal<DoubleBesselCache>(() => new DoubleBesselCache());
        DoubleBesselCache IExponentialModulator.BesselCache => _besselCache.Value;
        /// <summary>
        /// The target interval uses the stored Value. The standard interval passes Value through
        /// StandardBehavior, which decides the comparison depth.
        /// </summary>
        double IModulationEnvelope.GetModulationDepth(bool target) => target ? Value : StandardBehavior.GetStandard(Value);

        IEnumerable<ComplexCarrierTone> IModulationEnvelope.GetSideBands(double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase) =>
            this.ExpCarrierToneSideBands(modulationDepth, carrierTone, sideBandCache, modulationRate, spectralPhase);
    }
}
