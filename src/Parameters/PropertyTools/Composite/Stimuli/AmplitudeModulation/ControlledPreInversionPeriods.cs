using RALNOFEN.Parameters;
using Utils = RALNOFEN.Utility;

namespace Stimuli.Transforms.AmplitudeModulation
{
	/// <summary>
	/// Number of cycles until interaural inversion has a central pivot.
	/// </summary>
	[IntFieldDisplay("BaseValue", "Base Cycles",  10, 0, 100000, "cycles")]
	[IntFieldDisplay("Min", "Minimum Cycles",         0, 0, 100000, "cycles")]
	[IntFieldDisplay("Max", "Maximum Cycles",         1000, 0, 100000, "cycles")]
	public class ControlledPreInversionPeriods : ControlledSimpleIntProperty, IPreInversionPeriods
	{
		/// <summary>
		/// The count is the base class's current integer value. By default it starts at 10 cycles,
		/// within 0 to 1000.
		/// </summary>
		int IPreInversionPeriods.GetPeriodCount()
		{
			return GetValue();
		}
	}
}
