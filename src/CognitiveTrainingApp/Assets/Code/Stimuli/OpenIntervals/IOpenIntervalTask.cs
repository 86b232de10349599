/*
 * Specifies an open interval task. It provides a pre-stimulus interval obtained by a method call
 * each time, response and feedback times, and instruction and error text. It also gives the number
 * of forgiven false alarms, a callback taking the trial count, average response time and
 * false-alarm count, and its binary-outcome algorithm.
 */
using LightJson;

using RALNOFEN.Scripting;
using RALNOFEN.Audio;
using RALNOFEN.UI.Panels;
using static RALNOFEN.UI.Panels.Panel;

using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;

using Initialize = RALNOFEN.Parameters.InitializeIfNullAttribute;

namespace Stimuli
{
    public interface IOpenIntervalTask
    {
        double GetPreStimulusInterval();

        double ResponseTimeInterval { get; }
        double FeedbackDuration { get; }
        string InstructionsText { get; }
        string ErrorText { get; }
        double ErrorTextDuration { get; }

        int GetFalseAlarmsForgiven();
        void NotifyStats(int trialCount, double averageResponseTime, int falseAlarmCount);
        IBinaryOutcomeAlgorithm GetAlgorithm();
    }
}
