/*
 * Supplies an amplitude-modulation rate in Hz drawn by the inherited randomizing logic from a
 * roving range; the display attributes declare the bounds, central value, radius and radial
 * factor, and GetRate only reads the current value.
 */
using RALNOFEN.Parameters;
using Utils = RALNOFEN.Utility;

namespace Stimuli.Transforms.AmplitudeModulation
{
	/// <summary>
	/// Delivered amplitude modulation rates are chosen at random from a roving range.
	/// </summary>
	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
	[DoubleFieldDisplay("LowerBound", "Rate Lower Bound",       1.0, 0, 100000, "Hz")]
	[DoubleFieldDisplay("UpperBound", "Rate Upper Bound",       20,  0, 100000, "Hz")]
	[DoubleFieldDisplay("CentralValue", "Rate Central Value",   10,  0, 100000, "Hz")]
	[DoubleFieldDisplay("RovingRadius", "Rate Roving Radius",   5,   0, 100000, "Hz")]
	[DoubleFieldDisplay("RovingRadialFactor", "Rate Roving Radial Factor", 2, 1, 100000, "Hz")]
	public class RovingModulationRate : RandomizingDoubleProperty, IModulationRate
	{
		/// <summary>
		/// Explicit implementation, so the rate is only reachable through an IModulationRate
		/// reference.
		/// </summary>
		double IModulationRate.GetRate()
		{
			return DoubleValue;
		}
	}
}
