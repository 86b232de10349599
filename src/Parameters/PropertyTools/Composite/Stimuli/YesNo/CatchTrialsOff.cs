/*
 * Catch-trial choice that turns catch trials off: HasCatchTrials reports false, the other members
 * return fixed placeholder values, and reported statistics are dropped.
 */
using RALNOFEN.Audio;
using RALNOFEN.Audio.Envelopes;
using RALNOFEN.Parameters;

namespace Stimuli.YesNo
{
	[PropertyChoiceTitle("Off", "")]
	public class CatchTrialsOff : StimulusPropertyGroup, ICatchTrialScheme
	{
		string ICatchTrialScheme.ErrorText
		{
			get { return ""; }
		}
		double ICatchTrialScheme.ErrorTextDuration
		{
			get { return 0; }
		}
		bool ICatchTrialScheme.HasCatchTrials()
		{
			return false;
		}
		int ICatchTrialScheme.GetNextCatchTrial()
		{
			return -1;
		}
		int ICatchTrialScheme.GetFalseAlarmsForgiven()
		{
			return -1;
		}
		/// <summary>
		/// Stats are discarded here; nothing is stored for output.
		/// </summary>
		void ICatchTrialScheme.NotifyCatchTrialStats(int catchTrialCount, int falseAlarmCount)
		{
		}
	}
}
