/*
 * Timeout choice that switches timeouts off: IsEnabled is false, Timeout is -1, text is empty with
 * zero duration, and reported timeout counts are discarded.
 */
using RALNOFEN.Audio;
using RALNOFEN.Audio.Envelopes;
using RALNOFEN.Parameters;

namespace Stimuli.YesNo
{
	[PropertyChoiceTitle("Disabled", "")]
	public class TimeoutDisabled : StimulusPropertyGroup, ITimeoutScheme
	{
		double ITimeoutScheme.Timeout
		{
			get { return -1; }
		}
		string ITimeoutScheme.TimeoutText
		{
			get { return ""; }
		}
		double ITimeoutScheme.TimeoutTextDuration
		{
			get { return 0; }
		}
		bool ITimeoutScheme.IsEnabled()
		{
			return false;
		}
		void ITimeoutScheme.NotifyTimeoutStats(int timeoutCount)
		{
		}
	}
}
