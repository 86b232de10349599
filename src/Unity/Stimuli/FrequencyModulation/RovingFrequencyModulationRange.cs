/*
 * Supplies a randomized modulation range in Hz, returning the drawn value whatever the target
 * flag.
 */
using System;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.FM
{
	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
	[DoubleFieldDisplay("LowerBound", "Modulation Range Lower Bound", 10.0, 0.0, 100000.0, "Hz")]
	[DoubleFieldDisplay("UpperBound", "Modulation Range Upper Bound", 40.0, 0.0, 100000.0, "Hz")]
	[DoubleFieldDisplay("CentralValue", "Modulation Range Central Value", 20.0, 0.0, 100000.0, "Hz")]
	[DoubleFieldDisplay("RovingRadius", "Modulation Range Roving Radius", 10.0, 0.0, 100000.0, "Hz")]
	[DoubleFieldDisplay("RovingRadialFactor", "Modulation Range Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
	public class RovingFrequencyModulationRange : RandomizingDoubleProperty, IFrequencyModulationRange
	{
		double IFrequencyModulationRange.GetFrequencyModulationRange(bool target)
		{
			// FrequencyModulationRenderer divides this range by the rate to get the modulation
			// depth, so 20 Hz over a 2 Hz rate gives a beta of 10. The range is forced to 0 when
			// the rate is 0.
			return DoubleValue;
		}
	}
}
