// Fixed and controlled frequency modulation ranges (the standard interval has its own value).
using RALNOFEN.Parameters;

namespace Stimuli.FM
{
	/// <summary>
	/// Exposes the value held by SimpleDoubleValueStore as a frequency modulation range.
	/// </summary>
	[DoubleFieldDisplay("Value", "Modulation Range", 20.0, 0.0, 100000.0, "Hz")]
	[DoubleFieldDisplay("StandardValue", "Standard Modulation Range", 0.0, 0.0, 100000.0, "Hz")]
	public class FixedFrequencyModulationRange : SimpleDoubleValueStore, IFrequencyModulationRange
	{
		/// <summary>
		/// This is an explicit interface implementation, so it can only be called through an
		/// IFrequencyModulationRange reference, not on the class itself.
		/// </summary>
		double IFrequencyModulationRange.GetFrequencyModulationRange(bool target)
		{
			// The target flag goes straight to the inherited GetValue, so that method decides
			// which stored value comes back for target and standard intervals.
			return GetValue(target);
		}
	}

	/// <summary>
	/// Exposes ControlledDoubleProperty's value as a frequency modulation range, the same way the
	/// fixed range exposes its store.
	/// </summary>
	[DoubleFieldDisplay("BaseValue", "Base Modulation Range", 20.0, 0.0, 100000.0, "Hz")]
	[DoubleFieldDisplay("ConvergenceValue", "Convergence Modulation Range", 0.0, 0.0, 100000.0, "Hz")]
	[DoubleFieldDisplay("Min", "Minimum Modulation Range", 0.0, 0.0, 100000.0, "Hz")]
	[DoubleFieldDisplay("Max", "Maximum Modulation Range", 10000.0, 0.0, 100000.0, "Hz")]
	[DoubleFieldDisplay("StandardValue", "Standard Modulation Range", 0.0, 0.0, 100000.0, "Hz")]
	[DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000.0, "")]
	[DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 100000.0, "")]
	[DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2.0, 0.0, 100000.0, "Hz")]
	public class ControlledFrequencyModulationRange : ControlledDoubleProperty, IFrequencyModulationRange
	{
		/// <summary>
		/// This is also explicit, so it is reached only through the interface.
		/// </summary>
		double IFrequencyModulationRange.GetFrequencyModulationRange(bool target)
		{
			// Whether the target or standard value is returned is decided by the inherited
			// GetValue.
			return GetValue(target);
		}
	}
}
