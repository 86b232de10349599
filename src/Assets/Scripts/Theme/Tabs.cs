/*
 * Maps each tab button state to a background and text color through two switch methods.
 */
using UnityEngine;

namespace Theme
{
    public static class Tabs
    {
        /// <summary>
        /// MAX has no color mapping. Passing it to either method falls to the default branch, which
        /// logs an error.
        /// </summary>
        public enum TabButtonState
        {
            Selected,
            Enabled,
            Disabled,
            Hidden,
            Flashing,

            MAX
        }
        
        public static readonly Color SelectedButtonColor = Color.black;
        public static readonly Color SelectedTextColor = new Color32(231, 231, 231, 255);
        public static readonly Color EnabledButtonColor = new Color32(30, 30, 30, 255);
        public static readonly Color EnabledTextColor = new Color32(231, 231, 231, 255);
        /// <summary>
        /// Alpha 100 of 255 makes disabled buttons partly transparent.
        /// </summary>
        public static readonly Color DisabledButtonColor = new Color32(171, 171, 171, 100);
        public static readonly Color DisabledTextColor = new Color32(142, 142, 142, 255);
        public static readonly Color HighlightButtonColor = Color.white;
        public static readonly Color HighlightTextColor = Color.black;

        /// <summary>
        /// Hidden uses the same color as Disabled. Any value with no case logs an error and falls
        /// back to the enabled color.
        /// </summary>
        public static Color GetButtonColor(TabButtonState state)
        {
            switch (state)
            {
                case TabButtonState.Selected:
                    return SelectedButtonColor;
                case TabButtonState.Enabled:
                    return EnabledButtonColor;
                case TabButtonState.Disabled:
                    return DisabledButtonColor;
                case TabButtonState.Hidden:
                    return DisabledButtonColor;
                case TabButtonState.Flashing:
                    return HighlightButtonColor;
                default:
                    Debug.LogError(string.Format("Unexpected TabButtonState: {0}", state));
                    return EnabledButtonColor;
            }
        }

        /// <summary>
        /// Mirrors GetButtonColor state for state, so a new state must be added to both switches.
        /// </summary>
        public static Color GetButtonTextColor(TabButtonState state)
        {
            switch (state)
            {
                case TabButtonState.Selected:
                    return SelectedTextColor;
                case TabButtonState.Enabled:
                    return EnabledTextColor;
                case TabButtonState.Disabled:
                    return DisabledTextColor;
                case TabButtonState.Hidden:
                    return DisabledTextColor;
                case TabButtonState.Flashing:
                    return HighlightTextColor;
                default:
                    Debug.LogError(string.Format("Unexpected TabButtonState: {0}", state));
                    return EnabledButtonColor;
            }
        }
    }
}
