/*
 * Turns the two FM ear-setting enums into the labels shown to users.
 */
using UnityEngine;

namespace Stimuli.FM
{
    public static class FMEnumExtensions
    {
        public static string ToDisplayName(this FMBothEarsModulation modulation)
        {
            switch (modulation)
            {
                case FMBothEarsModulation.Diotic: return "Diotic";
                case FMBothEarsModulation.Inverted: return "Inverted";
                // A value with no case, such as one cast from an unlisted integer, is logged as an
                // error and shown as an empty label instead of throwing. The other method below
                // handles unknown values the same way.
                default:
                    Debug.LogError($"Unexpected FMBothEarsModulation: {modulation}");
                    return "";
            }
        }

        public static string ToDisplayName(this FMOtherEar otherEar)
        {
            switch (otherEar)
            {
                case FMOtherEar.Reference: return "Reference";
                case FMOtherEar.Silence: return "Silence";
                default:
                    Debug.LogError($"Unexpected FMOtherEar: {otherEar}");
                    return "";
            }
        }
    }
}
