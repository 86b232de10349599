/*
 * Pads a stream before and after by two separately chosen durations. Each duration comes in
 * seconds from an IPaddingDuration, which may be fixed, disabled, roving or controlled. Both
 * durations and the RMS behavior go to the PadBy extension, and both durations are read on every
 * call to ApplyPadding.
 */
using UnityEngine;

using RALNOFEN.Parameters;

using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Perception;
using RALNOFEN.Mathematics;

namespace Stimuli.Transforms
{
    [PropertyChoiceTitle("By Duration", "PadBy")]
    public class PadByStrategy : StimulusPropertyGroup, IPaddingStrategy
    {
        [AppendSelection(typeof(FixedPaddingDuration), typeof(DisabledPaddingDuration), typeof(RovingPaddingDuration), typeof(ControlledPaddingDuration))]
        [PropertyGroupTitle("Leading Padding Duration","")]
        public IPaddingDuration LeadingPaddingDuration { get; set; }

        [AppendSelection(typeof(FixedPaddingDuration), typeof(DisabledPaddingDuration), typeof(RovingPaddingDuration), typeof(ControlledPaddingDuration))]
        [PropertyGroupTitle("Trailing Padding Duration","")]
        public IPaddingDuration TrailingPaddingDuration { get; set; }

        IBGCStream IPaddingStrategy.ApplyPadding(IBGCStream inputStream, TransformRMSBehavior rmsBehavior)
        {
            return inputStream.PadBy(LeadingPaddingDuration.GetDuration(), TrailingPaddingDuration.GetDuration(), rmsBehavior);
        }
    }
}
