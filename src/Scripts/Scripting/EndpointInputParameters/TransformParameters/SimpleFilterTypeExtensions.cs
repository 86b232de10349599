/*
 * Maps each SimpleFilterType to its display label. A value with no case is logged as an error and
 * gets an empty string rather than an exception.
 */
using UnityEngine;

namespace Stimuli.Transforms
{
    public static class SimpleFilterTypeExtensions
    {
        public static string ToDisplayName(this SimpleFilterType filterType)
        {
            switch (filterType)
            {
                case SimpleFilterType.Bandpass: return "Bandpass";
                case SimpleFilterType.Highpass: return "Highpass";
                case SimpleFilterType.Lowpass: return "Lowpass";
                case SimpleFilterType.Notch: return "Notch";
                default:
                    Debug.LogError($"Unexpected SimpleFilterType: {filterType}");
                    return "";
            }
        }
    }
}
