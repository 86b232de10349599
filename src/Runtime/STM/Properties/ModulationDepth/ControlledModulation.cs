/*
 * Groups the controlled modulation choices: the user picks an exponential or a linear envelope.
 * Depth and sideband requests are forwarded unchanged to that envelope.
 */
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
namespace Stimuli.STM
{
    [PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Controlled)]
    public class ControlledModulation : StimulusPropertyGroup, IModulationDepth
    {
        /// <summary>
        /// Both members below dereference this property, so it must hold one of the two listed
        /// types before rendering, or the call throws.
        /// </summary>
        [AppendSelection(typeof(ControlledExponentialModulation), typeof(ControlledLinearModulation))]
        public IModulationEnvelope ModulationEnvelope { get; set; }
        double IModulationDepth.GetModulationDepth(bool target) => ModulationEnvelope.GetModulationDepth(target);

        IEnumerable<ComplexCarrierTone> IModulationDepth.GetSideBands(double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase) =>
            ModulationEnvelope.GetSideBands(modulationDepth, carrierTone, sideBandCache, modulationRate, spectralPhase);

    }
}
