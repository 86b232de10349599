/*
 * Gives a fixed target swipe direction, chosen from a dropdown of the four directions and returned
 * unchanged through ISwipeTargetDirection.
 */
using System.Collections.Generic;
using UnityEngine;
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyChoiceTitle("Fixed", "The target swipe direction is fixed")]
    [EnumDropdownDisplay("TargetDirection", "Target Direction", (int)SwipeTargetDirection.Right, "TargetDirectionChoices")]
    public class FixedSwipeDirection : StimulusPropertyGroup, ISwipeTargetDirection
    {
        [DisplayInputField("TargetDirection")]
        public SwipeTargetDirection SwipeDirection { get; set; }

        /// <summary>
        /// The dropdown attribute finds this method by the string "TargetDirectionChoices", so
        /// renaming it breaks the link. Values are the enum's integers, so a stored selection casts
        /// straight back to SwipeTargetDirection, and labels come from ToDisplayName.
        /// </summary>
        public static List<ValueNamePair> TargetDirectionChoices()
        {
            return new List<ValueNamePair>() {
                new ValueNamePair((int)SwipeTargetDirection.Right, SwipeTargetDirection.Right.ToDisplayName()),
                new ValueNamePair((int)SwipeTargetDirection.Left, SwipeTargetDirection.Left.ToDisplayName()),
                new ValueNamePair((int)SwipeTargetDirection.Up, SwipeTargetDirection.Up.ToDisplayName()),
                new ValueNamePair((int)SwipeTargetDirection.Down, SwipeTargetDirection.Down.ToDisplayName())
            };
        }

        SwipeTargetDirection ISwipeTargetDirection.GetTargetSwipeDirection()
        {
            return SwipeDirection;
        }
    }
}
