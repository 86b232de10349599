/*
 * Extension methods that turn swipe enums into display labels and into the opposite direction.
 * Values outside the known cases do not throw: they log an error through Unity's Debug.LogError
 * and return a fallback, which is an empty label or Left.
 */
using UnityEngine;
namespace Stimuli
{
    public static class StimEnumExtensions
    {

        public static string ToDisplayName(this SwipeTargetDirection direction)
        {
            switch (direction)
            {
                case SwipeTargetDirection.Right:
                    return "Right";
                case SwipeTargetDirection.Left:
                    return "Left";
                case SwipeTargetDirection.Up:
                    return "Up";
                case SwipeTargetDirection.Down:
                    return "Down";
                default:
                    // Reached only for values outside the four named members, for example an
                    // out-of-range integer cast to the enum; the caller gets an empty label.
                    Debug.LogError($"Unexpected SwipeTargetDirection: {direction}");
                    return "";
            }
        }
        /// <summary>
        /// For the four valid directions this is its own inverse: Invert(Invert(Up)) is Up.
        /// </summary>
        public static SwipeTargetDirection Invert(this SwipeTargetDirection direction)
        {
            switch (direction)
            {
                case SwipeTargetDirection.Right:
                    return SwipeTargetDirection.Left;
                case SwipeTargetDirection.Left:
                    return SwipeTargetDirection.Right;
                case SwipeTargetDirection.Up:
                    return SwipeTargetDirection.Down;
                case SwipeTargetDirection.Down:
                    return SwipeTargetDirection.Up;
                default:
                    Debug.LogError($"Unexpected SwipeTargetDirection: {direction}");
                    // The fallback is a valid direction, so an invalid input leaves this method
                    // looking like a normal swipe; only the logged error marks it.
                    return SwipeTargetDirection.Left;
            }
        }
        /// <summary>
        /// Only the two orientations have labels; anything else logs and yields an empty string.
        /// </summary>
        public static string ToDisplayName(this SwipeOrientation orientation)
        {
            switch (orientation)
            {
                case SwipeOrientation.UpDown:
                    return "Up/Down";
                case SwipeOrientation.LeftRight:
                    return "Left/Right";
                default:
                    Debug.LogError($"Unexpected SwipeOrientation: {orientation}");
                    return "";
            }
        }
    }
}
