/*
 * Specifies the settings a custom selection task reads: delays between trials and between stimuli,
 * instruction text and four button labels. It also offers a way to submit one averaged response
 * value and exposes the response-collection algorithm behind it.
 */
using UnityEngine;
using UnityEngine.UI;

using RALNOFEN.Extensions;
using RALNOFEN.Audio;
using RALNOFEN.UI.Panels;
using RALNOFEN.Scripting;
using static RALNOFEN.UI.Panels.Panel;

using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;

using Initialize = RALNOFEN.Parameters.InitializeIfNullAttribute;
using RALNOFEN.Scripting.Execution;
using RALNOFEN.Scripting.Information;

namespace Stimuli
{
    public interface ICustomSelectionTask
    {
        double InterTrialDuration { get; }
        double InterStimulusDelay { get; }
        string InstructionsText { get; }
        string Button1Text { get; }
        string Button2Text { get; }
        string Button3Text { get; }
        string Button4Text { get; }

        /// <summary>
        /// Takes a single averaged value, not each individual response.
        /// </summary>
        void SubmitAverageResponse(double responseValue);

        IResponseCollectionAlgorithm GetAlgorithm();
    }
}
