/*
 * Holds a user-chosen leading channel and a rule for where the following click plays, and answers
 * the double-click presentation queries from them. The primary channel is returned as stored. The
 * secondary channel is worked out on each call from FollowingChannel and the current leading
 * channel, so changing either one takes effect at once. GetFollowingChoices supplies the dropdown
 * entries that the attribute names.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using System.Collections.Generic;
using UnityEngine;

namespace Stimuli.Clicks
{
    [PropertyChoiceTitle("Fixed Channels")]
    [EnumDropdownDisplay("LeadingChannel", "Leading Click Channel", 0, "AudioChannelLRBPresentationNames")]
    [EnumDropdownDisplay("FollowingChannel", "Following Click Channel", 0, "GetFollowingChoices")]
    public class FixedDoubleClickPresentation
        : StimulusPropertyGroup, IDoubleClickPresentationOptions
    {
        [DisplayInputField("LeadingChannel")]
        public AudioChannel LeadingChannel { get; set; }

        [DisplayInputField("FollowingChannel")]
        public FollowingChannelBehavior FollowingChannel { get; set; }

        AudioChannel IDoubleClickPresentationOptions.GetPrimaryAudioChannel()
        {
            return LeadingChannel;
        }

        /// <summary>
        /// The following channel is derived rather than stored. For example, leading Left with
        /// Opposite gives Right, and with Both gives Both.
        /// </summary>
        AudioChannel IDoubleClickPresentationOptions.GetSecondaryAudioChannel()
        {
            return FollowingChannel.ToChannel(LeadingChannel);
        }

        //  This odd organization is necessary because RALNOFEN_Template wants static functions as inputs to EnumDropdownDisplay,
        //  and it was decided that the public modifier should be added to these EnumDisplayAttribute types.
        public static List<ValueNamePair> GetFollowingChoices()
        {
            // Each entry pairs the enum's integer value with its display name. The dropdown can
            // therefore map a selection straight back to a FollowingChannelBehavior.
            return new List<ValueNamePair>() {
                new ValueNamePair((int)FollowingChannelBehavior.Same, FollowingChannelBehavior.Same.ToDisplayName()),
                new ValueNamePair((int)FollowingChannelBehavior.Opposite, FollowingChannelBehavior.Opposite.ToDisplayName()),
                new ValueNamePair((int)FollowingChannelBehavior.Both, FollowingChannelBehavior.Both.ToDisplayName())
            };
        }
    }
}
