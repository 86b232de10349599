/*
 * Timeout choice that switches timeouts on: the entered timeout in seconds, the message and its
 * display time are served unchanged through ITimeoutScheme, and the count the task reports is
 * stored in an output field. The public properties are bound to the display fields of the same
 * names through the input and output field attributes.
 */
using RALNOFEN.Audio;
using RALNOFEN.Audio.Envelopes;
using RALNOFEN.Parameters;

namespace Stimuli.YesNo
{
	[PropertyChoiceTitle("Enabled", "")]
	[DoubleFieldDisplay("Timeout",             "Timeout Duration",     5,    0, 10000, "s")]
	[MultiLineStringFieldDisplay("TimeoutText", "Timeout Text",        "Oops! You didn't respond quickly enough.\nTry to listen carefully and respond promptly after each sound.")]
	[DoubleFieldDisplay("TimeoutTextDuration",  "Timeout Text Duration",6, 0, 10000, "s")]

	[StringFieldDisplay("TimeoutCount",         "Timeout Count Output",  "")]
	public class TimeoutEnabled : StimulusPropertyGroup, ITimeoutScheme
	{
		[DisplayInputField("Timeout")]
		public double Timeout { get; set; }
		[DisplayInputFieldKey("Timeout")]
		public string TimeoutKey { get; set; }

		[DisplayInputField("TimeoutText")]
		public string TimeoutText { get; set; }
		[DisplayInputField("TimeoutTextDuration")]
		public double TimeoutTextDuration { get; set; }

		[DisplayOutputFieldKey("TimeoutCount")]
		public string TimeoutCountKey { get; set; }
		[OutputField("TimeoutCount")]
		public int TimeoutCount { get; set; }

		double ITimeoutScheme.Timeout
		{
			get { return Timeout; }
		}
		string ITimeoutScheme.TimeoutText
		{
			get { return TimeoutText; }
		}
		double ITimeoutScheme.TimeoutTextDuration
		{
			get { return TimeoutTextDuration; }
		}
		bool ITimeoutScheme.IsEnabled()
		{
			return true;
		}
		void ITimeoutScheme.NotifyTimeoutStats(int timeoutCount)
		{
			// Replaces the previous count, so the output shows only the last value reported.
			TimeoutCount = timeoutCount;
		}
	}
}
