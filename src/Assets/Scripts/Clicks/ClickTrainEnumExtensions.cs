/*
 * Turns a FollowingChannelBehavior value into the label shown in dropdowns and into the concrete
 * output channel of a following click. The presentation classes use it to build their choice lists
 * and to find the secondary channel from the leading one. Each method handles the three known
 * behaviours. An unexpected value is logged and then falls back to a default.
 */
using RALNOFEN.Audio;
using UnityEngine;

namespace Stimuli.Clicks
{
    public static class ClickTrainEnumExtensions
    {
        public static string ToDisplayName(this FollowingChannelBehavior behavior)
        {
            switch (behavior)
            {
                case FollowingChannelBehavior.Same: return "Same";
                case FollowingChannelBehavior.Opposite: return "Opposite";
                case FollowingChannelBehavior.Both: return "Both";
                // An unknown behaviour logs an error and returns an empty label rather than
                // throwing.
                default:
                    Debug.LogError($"Unexpected {nameof(FollowingChannelBehavior)}: {behavior}");
                    return "";
            }
        }

        public static AudioChannel ToChannel(this FollowingChannelBehavior behavior, AudioChannel primaryChannel)
        {
            switch (behavior)
            {
                case FollowingChannelBehavior.Same:
                    return primaryChannel;

                // Opposite swaps Left and Right. A leading channel of Both stays Both, because it
                // has no single opposite.
                case FollowingChannelBehavior.Opposite:
                    switch (primaryChannel)
                    {
                        case AudioChannel.Left: return AudioChannel.Right;
                        case AudioChannel.Right: return AudioChannel.Left;
                        case AudioChannel.Both: return AudioChannel.Both;
                        default:
                            Debug.LogError($"Unexpected {nameof(AudioChannel)}: {primaryChannel}");
                            return AudioChannel.Both;
                    }

                case FollowingChannelBehavior.Both:
                    return AudioChannel.Both;

                // An unknown behaviour logs an error and returns the primary channel unchanged,
                // the same result as Same.
                default:
                    Debug.LogError($"Unexpected {nameof(FollowingChannelBehavior)}: {behavior}");
                    return primaryChannel;
            }
        }
    }
}
