using RALNOFEN.Parameters;
using Utils = RALNOFEN.Utility;

namespace Stimuli.Transforms.AmplitudeModulation
{
	/// <summary>
	/// Number of cycles until interaural inversion is always the same.
	/// </summary>
	[IntFieldDisplay("Value", "Cycles", 10, 0, 100000, "cycles")]
	public class FixedPreInversionPeriods : SimpleValueStore<int>, IPreInversionPeriods
	{
		/// <summary>
		/// Every stimulus gets the stored Value, which defaults to 10 cycles.
		/// </summary>
		int IPreInversionPeriods.GetPeriodCount()
		{
			return Value;
		}
	}
}
