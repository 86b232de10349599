/*
 * Supplies a randomized modulation rate in Hz. The target flag is ignored, so
 * FrequencyModulationRenderer reads DoubleValue the same way for both its target and non-target
 * rate.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.FM
{
	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
	[DoubleFieldDisplay("LowerBound", "Modulation Rate Lower Bound", 1.0, 0.0, 100000.0, "Hz")]
	[DoubleFieldDisplay("UpperBound", "Modulation Rate Upper Bound", 4.0, 0.0, 100000.0, "Hz")]
	[DoubleFieldDisplay("CentralValue", "Modulation Rate Central Value", 2.0, 0.0, 100000.0, "Hz")]
	[DoubleFieldDisplay("RovingRadius", "Modulation Rate Roving Radius", 1.0, 0.0, 100000.0, "Hz")]
	[DoubleFieldDisplay("RovingRadialFactor", "Modulation Rate Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
	public class RovingFrequencyModulationRate : RandomizingDoubleProperty, IFrequencyModulationRate
	{
		double IFrequencyModulationRate.GetFrequencyModulationRate(bool target)
		{
			// If this returns 0, the renderer replaces it with 1 Hz and sets the range to 0, which
			// leaves the carrier unmodulated.
			return DoubleValue;
		}
	}
}
