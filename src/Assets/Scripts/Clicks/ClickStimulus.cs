/*
 * Builds a single click by shaping a carrier with a Gaussian envelope centred on a chosen peak
 * time. The three overloads take a single tone, a collection of tones or a ready-made stream, and
 * all of them end in the same ApplyEnvelope call with PreservePreTransformRMS. The renderers call
 * these once for the early click and once for the late click, passing each click's own peak time.
 * The tone overload can rephase the carrier. The other two overloads instead move the carrier in
 * time by an optional time shift.
 */
using RALNOFEN.Audio;
using RALNOFEN.Audio.Envelopes;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Utility;
using Stimuli.Synthesized;
using System.Collections.Generic;
using System.Linq;

namespace Stimuli.Clicks
{
    public static class ClickStimulus
    {
        public static IBGCStream ConstructClick(double gaussianWidth,
            double peakTime,
            IWaveform waveform,
            ComplexCarrierTone carrierTone,
            bool peakAlign = true,
            double sigmaFloor = 3.0)
        {
            //  Phase offset necessary to ensure the center of the envelope aligns with the zero crossing.
            if (true == peakAlign)
            {
                // The subtracted term is the phase a tone of this frequency advances by peakTime,
                // so the tone reaches phase π/2 at the peak whatever its frequency. For example,
                // at 1000 Hz and peakTime 0.002 s, 2π·1000·0.002 = 4π, so the new phase is π/2 −
                // 4π.
                carrierTone = carrierTone.WithNewPhase((0.5 * System.Math.PI) - (2.0 * System.Math.PI * carrierTone.frequency * peakTime));
            }
            return waveform.GetStream(carrierTone).ApplyEnvelope(new GaussianEnvelope(gaussianWidth, peakTime, sigmaFloor), TransformRMSBehavior.PreservePreTransformRMS);
        }

        public static IBGCStream ConstructClick(double gaussianWidth,
            double peakTime,
            IWaveform waveform,
            IEnumerable<ComplexCarrierTone> carrierTones,
            double timeShift = 0,
            double sigmaFloor = 3.0)
        {
            //  Copy the CarrierTone array and apply any timeshifts.
            ComplexCarrierTone[] carrierTonesArray = carrierTones.ToArray();
            // The tones are copied into a new array first, so shifting the elements never alters
            // the caller's sequence. A zero shift skips the loop and keeps the tones as given.
            if (0 != timeShift)
            {
                for (int j = 0; j < carrierTonesArray.Length; j++)
                {
                    // Each element is replaced with a time-shifted copy. The renderers pass the
                    // click's peak time here, so every tone is moved along with the envelope's
                    // centre.
                    carrierTonesArray[j] = carrierTonesArray[j].TimeShift(timeShift);
                }
            }
            //  Construct the stimulus.
            return waveform.GetStream(carrierTonesArray).ApplyEnvelope(new GaussianEnvelope(gaussianWidth, peakTime, sigmaFloor), TransformRMSBehavior.PreservePreTransformRMS);
        }

        public static IBGCStream ConstructClick(double gaussianWidth,
            double peakTime,
            IBGCStream carrierStream,
            double timeShift = 0,
            double sigmaFloor = 3.0)
        {
            if (0 != timeShift)
            {
                // The stream is shifted only when timeShift is non-zero. This matches the
                // tone-collection overload, so a stream carrier lines up with the envelope the
                // same way.
                carrierStream = carrierStream.TimeShift(timeShift);
            }

            return carrierStream
                .ApplyEnvelope(new GaussianEnvelope(gaussianWidth, peakTime, sigmaFloor), TransformRMSBehavior.PreservePreTransformRMS);
        }
    }
}
