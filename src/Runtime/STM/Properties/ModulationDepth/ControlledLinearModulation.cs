/*
 * Supplies a controlled linear modulation amplitude, a unitless fraction whose fields range from 0
 * to 1 with a default maximum of 0.5. It renders the carrier plus one sideband on each side,
 * taking the depth from the inherited GetValue and the bands from the shared linear extension.
 */
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
namespace Stimuli.STM
{
    [PropertyChoiceTitle("Linear")]
    [DoubleFieldDisplay("BaseValue", "Base Amplitude", 0.1, 0, 1, "")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Amplitude", 0, 0, 1, "")]
    [DoubleFieldDisplay("Min", "Minimum Amplitude", 0, 0, 1, "")]
    [DoubleFieldDisplay("Max", "Maximum Amplitude", 0.5, 0, 1, "")]
    [DoubleFieldDisplay("StandardValue", "Standard Amplitude", 0, 0, 1, "")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 100, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.1, 0, 100, "dB")]
    public class ControlledLinearModulation : ControlledDoubleProperty, IModulationEnvelope
    {
        double IModulationEnvelope.GetModulationDepth(bool target) => GetValue(target);

        /// <summary>
        /// No Bessel cache is kept, because the linear band amplitudes are plain multiples of the
        /// depth.
        /// </summary>
        IEnumerable<ComplexCarrierTone> IModulationEnvelope.GetSideBands(double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase) =>
            this.LinCarrierToneSideBands(modulationDepth, carrierTone, sideBandCache, modulationRate, spectralPhase);
    }
}
