/*
 * Supplies an adaptively controlled modulation rate in Hz. The target flag is forwarded to the
 * base class, so FrequencyModulationRenderer can receive different rates for target and non-target
 * intervals.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.FM
{
	[DoubleFieldDisplay("BaseValue", "Base Modulation Rate", 2.0, 0.0, 100000.0, "Hz")]
	[DoubleFieldDisplay("ConvergenceValue", "Convergence Modulation Rate", 0.0, 0.0, 100000.0, "Hz")]
	[DoubleFieldDisplay("Min", "Minimum Modulation Rate", 0.0, 0.0, 100000.0, "Hz")]
	[DoubleFieldDisplay("Max", "Maximum Modulation Rate", 10000.0, 0.0, 100000.0, "Hz")]
	[DoubleFieldDisplay("StandardValue", "Standard Modulation Rate", 0.0, 0.0, 100000.0, "Hz")]
	[DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000.0, "")]
	[DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 100000.0, "")]
	[DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2.0, 0.0, 100000.0, "Hz")]
	public class ControlledFrequencyModulationRate : ControlledDoubleProperty, IFrequencyModulationRate
	{
		double IFrequencyModulationRate.GetFrequencyModulationRate(bool target)
		{
			// If either returned rate is 0, the renderer substitutes 1 Hz with zero range, which
			// produces an unmodulated carrier.
			return GetValue(target);
		}
	}
}
