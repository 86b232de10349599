using RALNOFEN.Parameters;
using Utils = RALNOFEN.Utility;

namespace Stimuli.Transforms.AmplitudeModulation
{
	/// <summary>
	/// Number of cycles until interaural inversion is chosen at random from a roving range.
	/// </summary>
	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
	[IntFieldDisplay("LowerBound", "Cycles Lower Bound",    5, 0, 100000, "cycles")]
	[IntFieldDisplay("UpperBound", "Cycles Upper Bound",    15, 0, 100000, "cycles")]
	[IntFieldDisplay("CentralValue", "Cycles Central Value", 10, 0, 100000, "cycles")]
	[IntFieldDisplay("RovingRadius", "Cycles Roving Radius", 5, 0, 100000, "cycles")]
	public class RovingPreInversionPeriods : RandomizingIntProperty, IPreInversionPeriods
	{
		/// <summary>
		/// IntValue is the randomized count from the base class. By default it spans 5 to 15
		/// cycles, which is 10 plus or minus a radius of 5.
		/// </summary>
		int IPreInversionPeriods.GetPeriodCount()
		{
			return IntValue;
		}
	}
}
