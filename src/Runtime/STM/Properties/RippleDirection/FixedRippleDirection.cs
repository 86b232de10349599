/*
 * Stores a fixed up or down ripple direction, chosen from a dropdown that GetRippleChoices fills.
 * A selectable standard behavior derives the standard interval's direction from the target's.
 */
using RALNOFEN.Parameters;
using System.Collections.Generic;
namespace Stimuli.STM
{
    [EnumDropdownDisplay("Value", "Direction", 0, "GetRippleChoices")]
    [EnumDropdownDisplay("StandardValue", "Direction", 0, "GetRippleChoices")]
    public class FixedRippleDirection : SimpleValueStore<RippleDirection>, IRippleDirection
    {
        [AppendSelection(typeof(MirroredStandardBehavior<RippleDirection>), typeof(SplitStandardBehavior<RippleDirection>))]
        public IStandardBehavior<RippleDirection> StandardBehavior { get; set; }

        RippleDirection IRippleDirection.GetRippleDirection(bool target) => target ? Value : StandardBehavior.GetStandard(Value);

        /// <summary>
        /// Builds the dropdown entries, pairing value 0 with Up's display name and value 1 with
        /// Down's.
        /// </summary>
        public static List<ValueNamePair> GetRippleChoices()
        {
            return new List<ValueNamePair>()
            {
                new ValueNamePair(0, RippleDirection.Up.ToDisplayName()),
                new ValueNamePair(1, RippleDirection.Down.ToDisplayName())
            };
        }
    }
}
