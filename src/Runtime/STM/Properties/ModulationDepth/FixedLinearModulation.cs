/*
 * Holds one fixed linear modulation amplitude between 0 and 1 and renders the carrier with one
 * sideband above it and one below.
 */
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
namespace Stimuli.STM
{
    [PropertyChoiceTitle("Linear")]
    [DoubleFieldDisplay("Value", "Modulation Amplitude", 0.1, 0, 1, "")]
    [DoubleFieldDisplay("StandardValue", "Standard Modulation Amplitude", 0.1, 0, 1, "")]
    public class FixedLinearModulation : SimpleDoubleValueStore, IModulationEnvelope
    {
        /// <summary>
        /// The target gets Value directly, and the standard gets StandardBehavior's mapping of that
        /// same Value.
        /// </summary>
        double IModulationEnvelope.GetModulationDepth(bool target) => target ? Value : StandardBehavior.GetStandard(Value);

        IEnumerable<ComplexCarrierTone> IModulationEnvelope.GetSideBands(double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase) =>
            this.LinCarrierToneSideBands(modulationDepth, carrierTone, sideBandCache, modulationRate, spectralPhase);
    }
}
