/*
 * Supplies a controlled modulation depth in decibels: the value comes from the inherited
 * controlled-double logic, and the sidebands follow the exponential, Bessel-based shape. The
 * shared extension method reads this object's per-thread Bessel cache through the interface when
 * it computes band amplitudes.
 */
using RALNOFEN.Parameters;
using System.Threading;
using System.Collections.Generic;
using RALNOFEN.Audio;
using static RALNOFEN.Mathematics.Bessel;
namespace Stimuli.STM
{
    [PropertyChoiceTitle("Exponential")]
    [DoubleFieldDisplay("BaseValue", "Base Depth", 10, 0, 100, "dB")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Depth", 0, 0, 100, "dB")]
    [DoubleFieldDisplay("Min", "Minimum Depth", 0, 0, 100, "dB")]
    [DoubleFieldDisplay("Max", "Maximum Depth", 40, 0, 100, "dB")]
    [DoubleFieldDisplay("StandardValue", "Standard Depth", 0, 0, 100, "dB")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 100, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.1, 0, 100, "dB")]
    public class ControlledExponentialModulation : ControlledDoubleProperty, IExponentialModulator
    {
        /// <summary>
        /// ThreadLocal gives each thread its own cache, so buffers built on separate threads never
        /// write into the same cache instance.
        /// </summary>
        private ThreadLocal<DoubleBesselCache> _besselCache =
            new ThreadLocal<DoubleBesselCache>(() => new DoubleBesselCache());
        DoubleBesselCache IExponentialModulator.BesselCache => _besselCache.Value;
        /// <summary>
        /// The depth for either interval is whatever the inherited GetValue returns for that flag.
        /// </summary>
        double IModulationEnvelope.GetModulationDepth(bool target) => GetValue(target);

        IEnumerable<ComplexCarrierTone> IModulationEnvelope.GetSideBands(double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase) =>
            this.ExpCarrierToneSideBands(modulationDepth, carrierTone, sideBandCache, modulationRate, spectralPhase);
    }
}
