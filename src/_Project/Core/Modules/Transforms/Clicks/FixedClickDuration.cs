/*
 * Gives a fixed click duration in seconds from millisecond values, with the maximum taken over
 * target and standard; for example, 4 ms gives 0.004 s.
 */
using System;
using RALNOFEN.Parameters;

namespace Stimuli.Clicks
{
	[DoubleFieldDisplayAttribute("Value", "Click Duration", 4, 0, 10000, "ms")]
	[DoubleFieldDisplayAttribute("StandardValue", "Standard Click Duration", 4, 0, 10000, "ms")]
	public class FixedClickDuration : SimpleDoubleValueStore, IClickDuration
	{
		double IClickDuration.GetDuration(bool target)
		{
			return .001 * GetValue(target);
		}

		double IClickDuration.GetMaxDuration()
		{
			return .001 * Math.Max(GetValue(true),GetValue(false));
		}
	}
}
