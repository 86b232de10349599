/*
 * Catch-trial choice that turns catch trials on: the stride to the next catch trial is drawn by
 * the selected roving behavior using the group's Randomizer, the error text and its duration are
 * served to the task, and the task's catch-trial and false-alarm counts are written back into
 * output fields. The display attributes declare the inputs and the two output slots.
 */
using RALNOFEN.Audio;
using RALNOFEN.Audio.Envelopes;
using RALNOFEN.Parameters;

namespace Stimuli.YesNo
{
	[PropertyChoiceTitle("On", "")]
	/// <summary>
	/// Catch Trial specific presentation
	/// </summary>
	[MultiLineStringFieldDisplay("ErrorText", "Error Text", "Oops! You responded when no sound was being played.\nTry to be very careful and make sure you can hear the sound before you respond.")]
	[DoubleFieldDisplay("ErrorTextDuration", "Error Text Duration",  6, 0, 10000, "s")]

	[IntFieldDisplay("LowerBound", "Stride Lower Bound", 4, 1, 10000, "trials")]
	[IntFieldDisplay("UpperBound", "Stride Upper Bound", 8, 1, 10000, "trials")]
	[IntFieldDisplay("CentralValue", "Stride Central Value", 6, 1, 10000, "trials")]
	[IntFieldDisplay("RovingRadius", "Stride Roving Radius", 2, 0, 10000, "trials")]

	[IntFieldDisplay("FalseAlarmsForgiven", "False Alarms Forgiven", 3, 0, 10000, "false alarms")]

	[StringFieldDisplay("FalseAlarmCount", "False Alarm Count Output", "")]
	[StringFieldDisplay("CatchTrialCount", "Catch Trial Count Output", "")]
	public class CatchTrialsOn : RandomizingStimulusPropertyGroup, ICatchTrialScheme
	{
		[DisplayInputField("ErrorText")]
		public string ErrorText { get; set; }
		[DisplayInputField("ErrorTextDuration")]
		public double ErrorTextDuration { get; set; }

		[AppendSelection(typeof(RadialIntRove), typeof(RangeIntRove))]
		[PropertyGroupTitle("Catch Trial Stride Behavior", "")]
		public IRovingIntBehavior RovingBehavior { get; set; }

		[DisplayInputField("FalseAlarmsForgiven")]
		public int FalseAlarmsForgiven { get; set; }
		[DisplayInputFieldKey("FalseAlarmsForgiven")]
		public string FalseAlarmsForgivenKey { get; set; }

		[DisplayOutputFieldKey("FalseAlarmCount")]
		public string FalseAlarmCountKey { get; set; }
		/// <summary>
		/// Written only by NotifyCatchTrialStats within this class.
		/// </summary>
		[OutputField("FalseAlarmCount")]
		public int FalseAlarmCount { get; set; }

		[DisplayOutputFieldKey("CatchTrialCount")]
		public string CatchTrialCountKey { get; set; }
		[OutputField("CatchTrialCount")]
		public int CatchTrialCount { get; set; }

		string ICatchTrialScheme.ErrorText
		{
			get { return ErrorText;}
		}
		double ICatchTrialScheme.ErrorTextDuration
		{
			get { return ErrorTextDuration; }
		}
		bool ICatchTrialScheme.HasCatchTrials()
		{
			return true;
		}
		int ICatchTrialScheme.GetNextCatchTrial()
		{
			// Draws through RovingBehavior with the inherited Randomizer, so the result follows
			// that randomizer's state.
			return RovingBehavior.GetRandomValue(Randomizer);
		}
		int ICatchTrialScheme.GetFalseAlarmsForgiven()
		{
			return FalseAlarmsForgiven;
		}
		void ICatchTrialScheme.NotifyCatchTrialStats(int catchTrialCount, int falseAlarmCount)
		{
			// Assignment replaces earlier values, so the output fields hold whatever the last call
			// reported.
			CatchTrialCount = catchTrialCount;
			FalseAlarmCount = falseAlarmCount;
		}
	}
}
