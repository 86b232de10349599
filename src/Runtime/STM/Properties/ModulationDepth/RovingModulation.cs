/*
 * Groups the roving modulation choices: an exponential or a linear randomizing envelope is
 * selected, and depth and sideband requests pass straight through to it.
 */
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
namespace Stimuli.STM
{
    [PropertyChoiceTitle("Roving")]
    public class RovingModulation : StimulusPropertyGroup, IModulationDepth
    {
        /// <summary>
        /// This must hold one of the two randomizing envelopes before either forwarding member
        /// runs, because neither member checks for null.
        /// </summary>
        [AppendSelection(typeof(RandomizingExponentialModulation), typeof(RandomizingLinearModulation))]
        public IModulationEnvelope ModulationEnvelope { get; set; }
        double IModulationDepth.GetModulationDepth(bool target) => ModulationEnvelope.GetModulationDepth(target);

        IEnumerable<ComplexCarrierTone> IModulationDepth.GetSideBands(double modulationDepth, ComplexCarrierTone carrierTone, Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase) =>
            ModulationEnvelope.GetSideBands(modulationDepth, carrierTone, sideBandCache, modulationRate, spectralPhase);
    }
}
