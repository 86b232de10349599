/*
 * Declares IntervalStyle, a visual style choice, and the timings and binary-outcome algorithm that
 * an interval task supplies.
 */
using LightJson;

using RALNOFEN.Scripting;
using RALNOFEN.Audio;
using RALNOFEN.UI.Panels;
using static RALNOFEN.UI.Panels.Panel;

using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;

using StepType = RALNOFEN.Parameters.Step<double>;

using Initialize = RALNOFEN.Parameters.InitializeIfNullAttribute;

/// <summary>
/// Declared outside any namespace, so code uses it without a namespace import; MAX equals 3.
/// </summary>
public enum IntervalStyle
{
    Sterile,
    Cartoon,
    Stylish,

    MAX
}

namespace Stimuli
{
    public interface IIntervalTaskParameters
    {
        IntervalStyle IntervalStyle { get; }
        double InterStimulusInterval { get; }
        double MinimumStimulusInterval { get; }
        double InterTrialInterval { get; }
        /// <summary>
        /// Feedback time is also part of the sentence and open interval task settings.
        /// </summary>
        double FeedbackDuration { get; }

        IBinaryOutcomeAlgorithm GetAlgorithm();
    }
}
