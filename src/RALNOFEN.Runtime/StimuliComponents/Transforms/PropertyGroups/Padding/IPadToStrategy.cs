/*
 * Pads a stream out to a total duration taken from an ISimulusDuration choice, placing the
 * stimulus at the front, center or back. GetStimulusDuration is called with true, and the result
 * goes to the PadTo extension together with the placement and the RMS behavior.
 * GetStimulusPlacementChoices feeds the placement dropdown, whose default is Center.
 */
using System.Collections.Generic;

using UnityEngine;

using RALNOFEN.Parameters;

using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Perception;
using RALNOFEN.Mathematics;

namespace Stimuli.Transforms
{
    [PropertyChoiceTitle("To Duration", "PadTo")]
    [EnumDropdownDisplay("Stimulus Placement","Stimulus Placement", (int)StreamPadder.StimulusPlacement.Center, "GetStimulusPlacementChoices")]
    public class PadToStrategy : StimulusPropertyGroup, IPaddingStrategy
    {
        [AppendSelection(typeof(FixedSimpleStimulusDuration), typeof(RovingStimulusDuration), typeof(ControlledSimpleStimulusDuration))]
        public ISimulusDuration StimulusDuration { get; set; }

        [DisplayInputField("Stimulus Placement")]
        public StreamPadder.StimulusPlacement StimulusPlacement { get; set; }

        IBGCStream IPaddingStrategy.ApplyPadding(IBGCStream inputStream, TransformRMSBehavior rmsBehavior)
        {
            return inputStream.PadTo(StimulusDuration.GetStimulusDuration(true), this.StimulusPlacement, rmsBehavior);
        }

        /// <summary>
        /// Builds the entries for the dropdown named in the class's EnumDropdownDisplay attribute.
        /// Each entry pairs a StreamPadder.StimulusPlacement value, cast to int, with its label.
        /// </summary>
        public static List<ValueNamePair> GetStimulusPlacementChoices()
        {
            return new List<ValueNamePair> {
                new ValueNamePair((int)StreamPadder.StimulusPlacement.Back, "Pad Back"),
                new ValueNamePair((int)StreamPadder.StimulusPlacement.Center, "Center Stimulus"),
                new ValueNamePair((int)StreamPadder.StimulusPlacement.Front, "Pad Front")
            };
        }
    }
}
