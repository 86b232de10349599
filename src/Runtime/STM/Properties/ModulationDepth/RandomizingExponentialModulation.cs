/*
 * Roves the exponential modulation depth in decibels through the inherited randomizing double. The
 * defaults are a central value of 10 dB, a radius of 2 dB and bounds of 8 to 12 dB. The drawn
 * value feeds the exponential sideband extension, which uses a per-thread Bessel cache.
 */
using RALNOFEN.Parameters;
using System.Threading;
using System.Collections.Generic;
using RALNOFEN.Audio;
using static RALNOFEN.Mathematics.Bessel;
namespace Stimuli.STM
{
    [DoubleFieldDisplay("LowerBound", "Modulation Depth Lower Bound", 8, 0, 100, "dB")]
    [DoubleFieldDisplay("UpperBound", "Modulation Depth Upper Bound", 12, 0, 100, "dB")]

    [DoubleFieldDisplay("CentralValue", "Modulation Depth Central Value", 10, 0, 100, "dB")]
    [DoubleFieldDisplay("RovingRadius", "Modulation Depth Roving Radius", 2, 0, 100, "dB")]
    [DoubleFieldDisplay("RovingRadialFactor", "Modulation Depth Roving Radial Factor", 2, 1, 100000, "")]
    [PropertyChoiceTitle("Exponential")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    public class RandomizingExponentialModulation : RandomizingDoubleProperty, IExponentialModulator
    {
        /// <summary>
        /// One cache instance is created per thread, on that thread's first access.
        /// </summary>
        private ThreadLocal<DoubleBesselCache> _besselCache =
            new ThreadLocal<DoubleBesselCache>(() => new DoubleBesselCache());
        DoubleBesselCache IExponentialModulator.BesselCache => _besselCache.Value;
        /// <summary>
        /// The target flag is ignored, so the target and standard intervals both receive the
        /// current drawn DoubleValue.
        /// </summary>
        double IModulationEnvelope.GetModulationDepth(bool target) => DoubleValue;
        IEnumerable<ComplexCarrierTone> IModulationEnvelope.GetSideBands(double modulationDepth, ComplexCarrierTone carrierTone,
            Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase) =>
            this.ExpCarrierToneSideBands(modulationDepth, carrierTone, sideBandCache, modulationRate, spectralPhase);
    }
}
