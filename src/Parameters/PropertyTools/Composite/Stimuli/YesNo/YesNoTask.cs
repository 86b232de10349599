using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Parameters.Algorithms.ConstantStimulus;
using RALNOFEN.Parameters.Algorithms.FixedPresentation;
using RALNOFEN.Parameters.Algorithms.ModifiedHughsonWestlake;
using RALNOFEN.Parameters.Algorithms.Progressive;
using RALNOFEN.Parameters.Algorithms.Scripted;
using RALNOFEN.Parameters.Algorithms.SimpleStaircase;
using RALNOFEN.Parameters.Algorithms.StagedStaircase;
using RALNOFEN.Parameters.Algorithms.AdaptiveScan;
using Utils = RALNOFEN.Utility;

namespace Stimuli.YesNo
{
	/// <summary>
	/// Specify the Yes/No Task attributes.
	/// </summary>
	[PropertyChoiceTitle("Yes/No Task", "YesNoTask")]
	[StringFieldDisplay("PresentationText",     "Presentation Text",                "")]
	[StringFieldDisplay("Instructions",         "Response Text",                    "")]
	[BoolDisplay("HideButtons",       "Hide Response Buttons",            true)]
	[StringFieldDisplay("TrialCount",           "Trial Count Output",               "")]
	[StringFieldDisplay("AverageResponseTime",  "Average Response Time Output",     "")]
	public class YesNoTask : StimulusPropertyGroup, ITaskConfiguration, IYesNoTask
	{
		/// <summary>
		/// the presentation text shows up at the beginning of the trial and will wait for the user to press a key
		/// after the initial selection is made.
		/// </summary>
		[DisplayInputField("PresentationText")]
		public string PresentationText { get; set; }

		/// <summary>
		/// Response text shows up after the interval and waits for the user to make the selection to continue.
		/// </summary>
		[DisplayInputField("Instructions")]
		public string ResponseText { get; set; }

		/// <summary>
		/// The InterTrialInterval is the amount of time between trials.
		/// There are options to make a persistent interval, which is not variable, and a roving interval.
		/// </summary>
		[AppendSelection(typeof(FixedIntertrialInterval), typeof(RovingIntertrialInterval))]
		public IIntertrialInterval IntertrialInterval { get; set; }

		/// <summary>
		/// Catch Trials can occur on a regular basis (every X trials), or scrambled.
		/// To disable catch trials is an option as well.
		/// </summary>
		[AppendSelection(typeof(CatchTrialsOn), typeof(CatchTrialsOff))]
		public ICatchTrialScheme CatchTrialScheme { get; set; }

		/// <summary>
		/// If a user does not respond within a certain amount of time, you can decide
		/// to take an action, such as penalizing, or stop the test, etc.
		/// </summary>
		[AppendSelection(typeof(TimeoutDisabled), typeof(TimeoutEnabled))]
		public ITimeoutScheme TimeoutScheme { get; set; }

		/// <summary>
		/// Useful if you want users to have to use a keyboard to respond rather than mouse clicks.
		/// </summary>
		[DisplayInputField("HideButtons")]
		public bool HideButtons { get; set; }

		/// <summary>
		/// You can pick between a number of adaptive procedures.
		/// </summary>
		[AppendSelection(typeof(ModifiedHughsonWestlakeAlgorithm),
		typeof(SimpleStaircaseAlgorithm),
		typeof(StagedStaircaseAlgorithm),
		typeof(FixedPresentationAlgorithm),
		typeof(ProgressiveAlgorithm),
		typeof(ConstantStimulusAlgorithm),
		typeof(AdaptiveScanAlgorithm),
		typeof(ScriptedAlgorithm))]
		public IBinaryOutcomeAlgorithm Algorithm { get; set; }

		/// <summary>
		/// Number of trials performed.
		/// </summary>
		[DisplayOutputFieldKey("TrialCount")]
		public string TrialCountKey { get; set; }

		/// <summary>
		/// NotifyStats fills this from the caller's trial count.
		/// </summary>
		[OutputField("TrialCount")]
		public int TrialCount { get; set; }

		/// <summary>
		/// Average time taken for responses.
		/// </summary>
		[DisplayOutputFieldKey("AverageResponseTime")]
		public string AverageResponseTimeKey { get; set; }

		/// <summary>
		/// NotifyStats fills this from the caller's average.
		/// </summary>
		[OutputField("AverageResponseTime")]
		public double AverageResponseTime { get; set; }

		TaskType ITaskConfiguration.GetTaskType()
		{
			return TaskType.YesNo;
		}

		/// <summary>
		/// The same Algorithm object is returned here and from IYesNoTask.GetAlgorithm(), so both
		/// interfaces share one instance.
		/// </summary>
		IAlgorithm ITaskConfiguration.GetAlgorithm()
		{
			return Algorithm;
		}

		string IYesNoTask.PresentationText
		{
			get { return PresentationText; }
		}
		string IYesNoTask.ResponseText
		{
			// The display key stays "Instructions" even though the property is ResponseText.
			get { return ResponseText; }
		}

		/// <summary>
		/// GetDuration() is called on every read and not cached, so a roving interval is asked
		/// again each time.
		/// </summary>
		double IYesNoTask.InterTrialInterval
		{
			get { return IntertrialInterval.GetDuration(); }
		}
		bool IYesNoTask.HideButtons
		{
			get { return HideButtons; }
		}
		/// <summary>
		/// The timeout members forward to the selected scheme. Under TimeoutDisabled they give
		/// empty text, 0 s and a -1 timeout, so check HasTimeout() first.
		/// </summary>
		string IYesNoTask.TimeoutText
		{
			get { return TimeoutScheme.TimeoutText; }
		}
		double IYesNoTask.TimeoutTextDuration
		{
			get { return TimeoutScheme.TimeoutTextDuration; }
		}
		bool IYesNoTask.HasTimeout()
		{
			return TimeoutScheme.IsEnabled();
		}
		double IYesNoTask.Timeout
		{
			get { return TimeoutScheme.Timeout; }
		}

		/// <summary>
		/// The catch-trial members forward to the selected scheme. Under CatchTrialsOff the next
		/// catch trial and the forgiven count are both -1, so check HasCatchTrials() first.
		/// </summary>
		string IYesNoTask.ErrorText
		{
			get { return CatchTrialScheme.ErrorText; }
		}
		double IYesNoTask.ErrorTextDuration
		{
			get { return CatchTrialScheme.ErrorTextDuration; }
		}
		bool IYesNoTask.HasCatchTrials()
		{
			return CatchTrialScheme.HasCatchTrials();
		}
		/// <summary>
		/// Under CatchTrialsOn each call draws a new stride, so call it once per catch trial
		/// scheduled.
		/// </summary>
		int IYesNoTask.GetNextCatchTrial()
		{
			return CatchTrialScheme.GetNextCatchTrial();
		}
		int IYesNoTask.GetFalseAlarmsForgiven()
		{
			return CatchTrialScheme.GetFalseAlarmsForgiven();
		}
		/// <summary>
		/// Each value goes to its owner: trial count and response time stay here, the timeout count
		/// goes to the timeout scheme, and the catch and false-alarm counts go to the catch scheme.
		/// Disabled or off schemes drop theirs.
		/// </summary>
		void IYesNoTask.NotifyStats(int trialCount, double averageResponseTime, int timeoutCount, int catchTrialCount, int falseAlarmCount)
		{
			TrialCount = trialCount;
			AverageResponseTime = averageResponseTime;
			TimeoutScheme.NotifyTimeoutStats(timeoutCount);
			CatchTrialScheme.NotifyCatchTrialStats(catchTrialCount, falseAlarmCount);
		}
		IBinaryOutcomeAlgorithm IYesNoTask.GetAlgorithm()
		{
			return Algorithm;
		}
	}
}
