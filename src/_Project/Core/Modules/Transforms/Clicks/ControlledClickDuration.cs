/*
 * Gives a click duration in seconds from a controlled value entered in milliseconds, multiplying
 * the target or standard value by 0.001.
 */
using System;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Clicks
{
	[DoubleFieldDisplayAttribute("BaseValue", "Base Click Duration", 4, 0, 10000, "ms")]
	[DoubleFieldDisplayAttribute("ConvergenceValue", "Convergence Click Duration", 0, 0, 10000, "ms")]
	[DoubleFieldDisplayAttribute("Min", "Minimum Click Duration", 0, 0, 10000, "ms")]
	[DoubleFieldDisplayAttribute("Max", "Maximum Click Duration", 20, 0, 10000, "ms")]
	[DoubleFieldDisplayAttribute("StandardValue", "Standard Click Duration", 4, 0, 10000, "ms")]
	[DoubleFieldDisplayAttribute("BaseMajorFactor", "Base Major Factor", 2, 1, 100, "")]
	[DoubleFieldDisplayAttribute("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 10000, "")]
	[DoubleFieldDisplayAttribute("BaseStepSize", "Base Step Size", 2, 0, 10000, "ms")]
	public class ControlledClickDuration : ControlledDoubleProperty, IClickDuration
	{
		double IClickDuration.GetDuration(bool target)
		{
			return .001 * GetValue(target);
		}

		double IClickDuration.GetMaxDuration()
		{
			// Takes the larger of the target and standard values, so a 4 ms standard and a 6 ms
			// target give 0.006 s.
			return .001 * Math.Max(GetValue(true),GetValue(false));
		}
	}
}
