/*
 * Builds the audio stream for one stimulus interval. It reads each stimulus property for the
 * target or standard flag and folds the ripple direction into the sign of the spectral rate. It
 * then hands everything to an STMAudioClip.
 */
using UnityEngine;
using RALNOFEN.Audio;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using RALNOFEN.Audio.Synthesis;
using Debug = UnityEngine.Debug;

namespace Stimuli.STM
{
    public class STMRenderer:SoundBase
    {
        /// <summary>
        /// The as-cast yields null if the base stimulus is not an STMStimulus.
        /// </summary>
        private STMStimulus Stimulus => stimBase as STMStimulus;


        public STMRenderer(STMStimulus stimulus):base(stimulus)
        {
        }

        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            double temporalModulationRate = Stimulus.TemporalModulationRate.GetTemporalModulationRate(target);
            double spectralModulationRate = Stimulus.SpectralModulationRate.GetSpectralModulationRate(target);
            RippleDirection rippleDirection = Stimulus.RippleDirection.GetRippleDirection(target);
            // Down negates the spectral rate, so 2 becomes -2. An unexpected direction logs an
            // error and keeps the positive rate.
            if (rippleDirection != RippleDirection.Up)
            {
                if (rippleDirection == RippleDirection.Down)
                {
                    spectralModulationRate *= -1;
                }
                else
                {
                    Debug.LogError($"Unexpected RippleDirection: {rippleDirection}");
                }
            }

            // The sideband method goes in as a delegate, so the clip calls back into the currently
            // selected modulation-depth choice.
            return new STMAudioClip(Stimulus.StimulusDuration.GetStimulusDuration(target),
                Stimulus.CarrierDistribution.GetCarrierTones(target), Stimulus.ModulationDepth.GetModulationDepth(target),
                spectralModulationRate, temporalModulationRate, Stimulus.ModulationDepth.GetSideBands, Randomizer);
        }
    }
}
