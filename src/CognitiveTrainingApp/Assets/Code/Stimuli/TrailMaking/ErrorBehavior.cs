/*
 * Lets a trail making task decide whether to stop. ShouldStop takes the elapsed seconds and the
 * error count and returns None, TooManyErrors or TimesUp. Through softStop it also reports whether
 * the stop is soft.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

using RALNOFEN.Utility;
using RALNOFEN.Audio;
using RALNOFEN.Extensions;
using RALNOFEN.Study;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Panels;
using static RALNOFEN.UI.Panels.Panel;

using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;

using Initialize = RALNOFEN.Parameters.InitializeIfNullAttribute;

namespace ACT.TrailMaking
{
    public enum TrailMakingStopType
    {
        None,
        TooManyErrors,
        TimesUp
    }

    [PropertyGroupTitle("Error Behavior", "ErrorBehavior")]
    [PropertyGroupInfo("How the trail making task responds to errors.")]
    public interface ITrailMakingErrorBehavior : IPropertyGroup
    {
        TrailMakingStopType ShouldStop(double secondsElapsed, int errorCount, out bool softStop);
    }
}
