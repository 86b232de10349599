/*
 * Specifies a yes/no task: intertrial timing, presentation and response text, and optional button
 * hiding. It also covers an optional timeout with its message, optional catch trials with error
 * text, the next catch trial, forgiven false alarms, and the binary-outcome algorithm. NotifyStats
 * takes counts of trials, timeouts, catch trials and false alarms together with the average
 * response time.
 */
using UnityEngine;
using UnityEngine.UI;

using RALNOFEN.Scripting;
using RALNOFEN.Extensions;
using RALNOFEN.Audio;
using RALNOFEN.UI.Panels;
using static RALNOFEN.UI.Panels.Panel;

using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;

using Initialize = RALNOFEN.Parameters.InitializeIfNullAttribute;

namespace Stimuli
{
    public interface IYesNoTask
    {
        double InterTrialInterval { get; }
        string PresentationText { get; }
        string ResponseText { get; }
        bool HideButtons { get; }
        
        bool HasTimeout();
        double Timeout { get; }
        string TimeoutText { get; }
        double TimeoutTextDuration { get; }

        bool HasCatchTrials();
        string ErrorText { get; }
        double ErrorTextDuration { get; }

        int GetNextCatchTrial();
        int GetFalseAlarmsForgiven();

        void NotifyStats(int trialCount, double averageResponseTime, int timeoutCount, int catchTrialCount, int falseAlarmCount);
        IBinaryOutcomeAlgorithm GetAlgorithm();


    }
}
