/*
 * Supplies an amplitude-modulation rate in Hz that the inherited controlled-property logic
 * adjusts; the class adds only the IModulationRate view of that value, and the display attributes
 * declare its base, convergence, limit and step fields.
 */
using RALNOFEN.Parameters;
using Utils = RALNOFEN.Utility;

namespace Stimuli.Transforms.AmplitudeModulation
{
	/// <summary>
	/// Delivered amplitude modulation changes based on the listener's performance.
	/// </summary>
	[DoubleFieldDisplay("BaseValue", "Base Rate", 10,   0, 100000, "Hz")]
	[DoubleFieldDisplay("ConvergenceValue", "Convergence Rate", 0, 0, 100000, "Hz")]
	[DoubleFieldDisplay("Min", "Minimum Rate",  0,     0, 100000, "Hz")]
	[DoubleFieldDisplay("Max", "Maximum Rate",  10000, 0, 100000, "Hz")]
	[DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100000, "")]
	[DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 100000, "")]
	[DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.5,   0, 100000, "Hz")]
	public class ControlledModulationRate : ControlledSimpleDoubleProperty, IModulationRate
	{
		double IModulationRate.GetRate()
		{
			// Passes the inherited value through unchanged, with no unit conversion.
			return GetValue();
		}
	}
}
