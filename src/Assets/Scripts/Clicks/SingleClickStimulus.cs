/*
 * Describes a dichotic click: one click per ear, with the two separated by an interaural time
 * difference. The user picks implementations for presentation, duration, interaural delay and
 * carrier from the types listed in each AppendSelection attribute. ConstructSound passes the
 * object to SingleClickRenderer, which turns these settings into the two-channel stream.
 */
using RALNOFEN.Audio.Envelopes;
using RALNOFEN.Parameters;
using System;

namespace Stimuli.Clicks
{
    [PropertyChoiceTitle("Single Dichotic Click", "SingleDichoticClick")]
    public class SingleClickStimulus
        : StimulusBase
    {
        /// <summary>
        /// The leading ear is either fixed or randomized. The renderer places the delayed click on
        /// the channel returned by Flip of that ear.
        /// </summary>
        [AppendSelection(typeof(FixedSingleClickPresentation),
                            typeof(RandomizedSingleClickPresentation))]
        public ISingleClickPresentationOptions PresentationOptions { get; set; }

        [AppendSelection(typeof(FixedClickDuration),
                            typeof(RovingClickDuration),
                            typeof(ControlledClickDuration))]
        public IClickDuration ClickDuration { get; set; }

        /// <summary>
        /// This property supplies the delay in seconds between the two ears' click peaks.
        /// </summary>
        [AppendSelection(typeof(FixedInterAuralDelay),
                            typeof(RovingInterAuralDelay),
                            typeof(ControlledInterAuralDelay))]
        public IInterAuralDelay InterAuralDelay { get; set; }

        [AppendSelection(   typeof(FixedSingleToneCarrierComposition),
                            typeof(RovingSingleToneCarrierComposition),
                            typeof(NoiseCarrierComposition),
                            typeof(WhiteNoiseCarrierComposition),
                            typeof(FixedHarmonicComplexCarrierComposition),
                            typeof(RovingHarmonicComplexCarrierComposition))]
        public ICarrierComposition CarrierComposition { get; set; }

        /// <summary>
        /// The returned renderer holds this stimulus and reads its settings on every BuildBuffer
        /// call.
        /// </summary>
        public override SoundBase ConstructSound()
        {
            return new SingleClickRenderer(this);
        }
    }
}
