/*
 * Renders a dichotic click as one stream on each BuildBuffer call. The same click is placed in
 * both ears, with the second ear's peak delayed by the interaural time difference. The peak times
 * are shifted together so that their midpoint lies halfway between samples. Each peak then gets an
 * enveloped click from ClickStimulus.ConstructClick under the selected carrier scheme. The leading
 * click goes to the chosen channel and the delayed click to the channel returned by Flip, and the
 * two are summed.
 */
using RALNOFEN.Audio;
using RALNOFEN.Audio.Envelopes;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Utility;
using System;
using System.Linq;

namespace Stimuli.Clicks
{
    public class SingleClickRenderer : SoundBase
    {
        private SingleClickStimulus Stimulus
        {
            // The cast yields null for any other stimulus type, and the property reads below would
            // then throw.
            get { return this.stimBase as SingleClickStimulus; }
        }

        public SingleClickRenderer(SingleClickStimulus stimulus)
            : base(stimulus)
        {

        }

        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            //  Get input parameters.
            var clickDuration = Stimulus.ClickDuration.GetDuration(target);
            var interAuralDelay = Stimulus.InterAuralDelay.GetDelay(target);

            //  Compute timing parameters for the absolute maximum value at the probabilistically
            //  most likely time.
            var earlyPeakTime = 0.5 * clickDuration;
            // Unlike the sequential renderer, no click duration is added here, so the two
            // envelopes overlap and differ only by the delay. For example, 0.004 s and 0.0005 s
            // give peaks at 0.002 and 0.0025.
            var latePeakTime = earlyPeakTime + interAuralDelay;

            //  Get presentation channel properties.
            var leadingChannel = Stimulus.PresentationOptions.GetLeadingAudioChannel();

            //  Adjust peakTimes by a factor of [-1, 1] "samples",
            //  to ensure that the peaks don't align with a whole sample.
            {
                //  In which sample does the simple average, peakTimeAverage, land?
                var peakTimeAverage = 0.5 * (earlyPeakTime + latePeakTime);
                // For example, at 44100 Hz the average of 0.00225 s gives 99.225, which floors to
                // sample 99.
                var sample = Math.Floor(peakTimeAverage * Stimulus.SamplingRate);
                var sampleTime = sample / Stimulus.SamplingRate;
                // Continuing the example, 99/44100 + 0.5/44100 − 0.00225 ≈ +0.0000062 s. Adding
                // this to both peaks keeps the interaural delay exact while moving the midpoint
                // between samples 99 and 100.
                var offset = sampleTime + 0.5 / Stimulus.SamplingRate - peakTimeAverage;
                earlyPeakTime += offset;
                latePeakTime += offset;
            }

            //  Compute the streams for the early and late clicks.
            IBGCStream leadingStream;
            IBGCStream followingStream;
            // The scheme decides how the carrier is fetched, and every handled branch yields one
            // click per peak time. An unknown scheme throws NotSupportedException.
            switch (Stimulus.CarrierComposition.CarrierScheme)
            {
                case CarrierScheme.Tone:
                {
                    // One tone serves both ears. ConstructClick rephases it against each peak
                    // time, so each ear's click keeps the same relation to its own envelope.
                    var carrierTone = Stimulus.CarrierComposition.GetCarrierTone(target);
                    leadingStream = ClickStimulus.ConstructClick(clickDuration, earlyPeakTime, Stimulus.CarrierComposition.GetWaveform(), carrierTone);
                    followingStream = ClickStimulus.ConstructClick(clickDuration, latePeakTime, Stimulus.CarrierComposition.GetWaveform(), carrierTone);
                    break;
                }
                case CarrierScheme.ToneCollection:
                {
                    var carrierTonesArray = Stimulus.CarrierComposition.GetCarrierTones(target).ToArray();
                    // Each click shifts its own copy of the shared tones by its peak time. The
                    // shift differs only by the interaural delay.
                    leadingStream = ClickStimulus.ConstructClick(clickDuration, earlyPeakTime, Stimulus.CarrierComposition.GetWaveform(), carrierTonesArray, earlyPeakTime);
                    followingStream = ClickStimulus.ConstructClick(clickDuration, latePeakTime, Stimulus.CarrierComposition.GetWaveform(), carrierTonesArray, latePeakTime);
                    break;
                }
                case CarrierScheme.Stream:
                {
                    // Forking gives each ear a stream drawn from the same carrier, so the two ears
                    // can differ in timing.
                    var earlyCarrierStream = Stimulus.CarrierComposition
                        .GetCarrierStream(target)
                        .Fork(out IBGCStream lateCarrierStream);
                    leadingStream = ClickStimulus.ConstructClick(clickDuration, earlyPeakTime, earlyCarrierStream, earlyPeakTime);
                    followingStream = ClickStimulus.ConstructClick(clickDuration, latePeakTime, lateCarrierStream, latePeakTime);
                    break;
                }
                default:
                {
                    throw new NotSupportedException($"Unexpected CarrierScheme: {Stimulus.CarrierComposition.CarrierScheme}");
                }
            }

            //  Combine the early and late clicks into a long streaum.
            return new StreamAdder(
                            leadingStream.SelectiveUpChannel(leadingChannel),
                            followingStream.SelectiveUpChannel(leadingChannel.Flip())
                        );
        }
    }
}
