/*
 * Fixed colors for swipe tasks: shading, target, non-target and standard elements.
 */
using UnityEngine;

namespace Theme
{
    public static class SwipeTasks
    {
        public static readonly Color Shading = new Color(.9f, .9f, .9f);
        public static readonly Color TargetColor = Color.green;
        public static readonly Color NonTargetColor = Color.blue;
        public static readonly Color StandardColor = Color.white;
    }
}
