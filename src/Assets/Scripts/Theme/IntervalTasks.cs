using UnityEngine;
using UnityEngine.UI;

namespace Theme
{
    public static class IntervalTasks
    {
        public enum IntervalButtonState
        {
            Clickable,       // Any availible key normal
            Pressed,         // Any availible key when pressed
            Disabled,        // Any key that is not availible (not skip)
            Cued,            // The key that is cued to be pressed
            NonCued,         // All keys that are in the set but not cued
            FlashingCorrect, // Flashing feedback, key was correctly pressed
            FlashingIncorrect,//Flashing feedback, key was incorrectly pressed

            /// <summary>
            /// A count sentinel, not a real state. Passing it to GetStateColor hits the default
            /// branch and logs an error.
            /// </summary>
            MAX
        }


        public static readonly Color NormalButtonColor = Color.white;
        public static readonly Color PressedButtonColor = new Color32(190, 190, 190, 255);
        /// <summary>
        /// An alpha of 128 is about half opacity. NonCued shares this colour with Disabled.
        /// </summary>
        public static readonly Color DisabledButtonColor = new Color32(255, 255, 255, 128);
        public static readonly Color CuedButtonColor = Color.blue;
        public static readonly Color CorrectFeedbackColor = Color.green;
        public static readonly Color IncorrectFeedbackColor = Color.red;
        

        public static Color GetStateColor(IntervalButtonState state)
        {
            switch (state)
            {
                case IntervalButtonState.Clickable:
                    return NormalButtonColor;
                case IntervalButtonState.Pressed:
                    return PressedButtonColor;
                case IntervalButtonState.Disabled:
                    return DisabledButtonColor;
                case IntervalButtonState.NonCued:
                    return DisabledButtonColor;
                case IntervalButtonState.Cued:
                    return CuedButtonColor;
                case IntervalButtonState.FlashingCorrect:
                    return CorrectFeedbackColor;
                case IntervalButtonState.FlashingIncorrect:
                    return IncorrectFeedbackColor;
                default:
                    Debug.LogError(string.Format("Unsupported state: {0}", state));
                    return NormalButtonColor;
            }
        }
    }
    
}
