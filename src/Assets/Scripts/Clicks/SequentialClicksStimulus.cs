/*
 * Describes a stimulus of two clicks in sequence, assembled from four interchangeable settings:
 * channel presentation, click duration, the gap between clicks, and the carrier. Each
 * AppendSelection attribute lists the types a user may pick for its property. ConstructSound hands
 * the whole object to SequentialClicksRenderer, which reads these properties each time it builds a
 * buffer.
 */
using RALNOFEN.Audio.Envelopes;
using RALNOFEN.Parameters;

namespace Stimuli.Clicks
{
    [PropertyChoiceTitle("Sequential Clicks", "SequentialClicks")]
    public class SequentialClicksStimulus
        : StimulusBase
    {
        /// <summary>
        /// These are the types that can fill this property: fixed channels, or a randomized leading
        /// channel.
        /// </summary>
        [AppendSelection(typeof(FixedDoubleClickPresentation),
                            typeof(RandomizedDoubleClickPresentation))]
        public IDoubleClickPresentationOptions PresentationOptions { get; set; }

        [AppendSelection(typeof(FixedClickDuration),
                            typeof(RovingClickDuration),
                            typeof(ControlledClickDuration))]
        public IClickDuration ClickDuration { get; set; }

        [AppendSelection(typeof(FixedInterClickDelay),
                            typeof(RovingInterClickDelay),
                            typeof(ControlledInterClickDelay))]
        public IInterClickDelay InterClickDelay { get; set; }

        /// <summary>
        /// This carrier choice decides which CarrierScheme branch the renderer takes: a single
        /// tone, a tone collection, or a stream.
        /// </summary>
        [AppendSelection(   typeof(FixedSingleToneCarrierComposition),
                            typeof(RovingSingleToneCarrierComposition),
                            typeof(NoiseCarrierComposition),
                            typeof(WhiteNoiseCarrierComposition),
                            typeof(FixedHarmonicComplexCarrierComposition),
                            typeof(RovingHarmonicComplexCarrierComposition))]
        public ICarrierComposition CarrierComposition { get; set; }

        /// <summary>
        /// The renderer keeps this object and reads its properties when each buffer is built. Later
        /// property changes are therefore seen without building a new renderer.
        /// </summary>
        public override SoundBase ConstructSound()
        {
            return new SequentialClicksRenderer(this);
        }
    }
}
