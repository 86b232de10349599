/*
 * Roves the linear modulation amplitude, a fraction with default bounds of 0.05 to 0.15 around a
 * central value of 0.1. It renders the result as a carrier with one sideband on each side.
 */
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
namespace Stimuli.STM
{
    [DoubleFieldDisplay("LowerBound", "Modulation Depth Lower Bound", 0.05, 0, 1, "")]
    [DoubleFieldDisplay("UpperBound", "Modulation Depth Upper Bound", 0.15, 0, 1, "")]

    [DoubleFieldDisplay("CentralValue", "Modulation Depth Central Value", 0.1, 0, 1, "dB")]
    [DoubleFieldDisplay("RovingRadius", "Modulation Depth Roving Radius", 0.05, 0, 1, "dB")]
    [DoubleFieldDisplay("RovingRadialFactor", "Modulation Depth Roving Radial Factor", 2, 1, 100000, "")]
    [PropertyChoiceTitle("Linear")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    public class RandomizingLinearModulation : RandomizingDoubleProperty, IModulationEnvelope
    {
        /// <summary>
        /// Returns the current drawn DoubleValue whatever the target flag, so the standard and the
        /// target share one depth.
        /// </summary>
        double IModulationEnvelope.GetModulationDepth(bool target) => DoubleValue;
        /// <summary>
        /// The linear bands need no Bessel cache, so this class keeps none.
        /// </summary>
        IEnumerable<ComplexCarrierTone> IModulationEnvelope.GetSideBands(double modulationDepth, ComplexCarrierTone carrierTone,
            Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase) =>
            this.LinCarrierToneSideBands(modulationDepth, carrierTone, sideBandCache, modulationRate, spectralPhase);
    }
}
