// The catch trial and timeout schemes of the yes/no task.
using RALNOFEN.Parameters;

namespace Stimuli.YesNo
{
    /// <summary>
    /// The catch-trial settings the yes/no task reads: whether catch trials occur, the next catch
    /// trial's number, how many false alarms are forgiven, and the error message with its display
    /// time.
    /// </summary>
    [PropertyGroupTitle("Catch Trials", "")]
    public interface ICatchTrialScheme : IPropertyGroup
    {
        string ErrorText { get; }
        double ErrorTextDuration { get; }
        bool HasCatchTrials();
        int GetNextCatchTrial();
        int GetFalseAlarmsForgiven();
        void NotifyCatchTrialStats(int catchTrialCount, int falseAlarmCount);
    }

    /// <summary>
    /// The timeout settings: whether a timeout is enabled, its length, the text shown and for how
    /// long, plus a hook for the timeout count.
    /// </summary>
    [PropertyGroupTitle("Timeout", "")]
    public interface ITimeoutScheme : IPropertyGroup
    {
        double Timeout { get; }
        string TimeoutText { get; }
        double TimeoutTextDuration { get; }
        bool IsEnabled();
        void NotifyTimeoutStats(int timeoutCount);
    }
}
