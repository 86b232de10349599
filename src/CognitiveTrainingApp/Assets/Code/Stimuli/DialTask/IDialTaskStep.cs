/*
 * Extends response collection with the dial settings: title and direction labels, masking of
 * bounds, timings, rotations per step, the step range and the starting step.
 */
using UnityEngine;
using UnityEngine.UI;

using RALNOFEN.Audio;
using RALNOFEN.Scripting;

using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;

using Initialize = RALNOFEN.Parameters.InitializeIfNullAttribute;

namespace Stimuli
{
    public interface IDialTaskParameters : IResponseCollectionTask
    {
        string TitleText { get; }
        string IncreaseText { get; }
        string DecreaseText { get; }
        bool MaskBounds { get; }
        double InterTrialDuration { get; }
        double InterStimulusDuration { get; }
        double RotationsPerStep { get; }
        int StepRange { get; }
        int InitialStepValue { get; }

        /// <summary>
        /// Moves the dial to the given step number and reports the resulting StepStatus.
        /// </summary>
        StepStatus SetStepValue(int stepNumber);
    }
}
