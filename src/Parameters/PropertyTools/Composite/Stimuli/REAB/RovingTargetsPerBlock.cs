using RALNOFEN.Parameters;
using Utils = RALNOFEN.Utility;

namespace Stimuli.REABXTask
{
	/// <summary>
	/// Number of target intervals per block is chosen at random from a roving range.
	/// </summary>
	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreqBlock23")]
	[IntFieldDisplay("LowerBound",      "Target Intervals Lower Bound",     4, 0, 10000, "targets")]
	[IntFieldDisplay("UpperBound",      "Target Intervals Upper Bound",     6, 0, 10000, "targets")]
	[IntFieldDisplay("CentralValue",    "Target Intervals Central Value",   5, 0, 10000, "targets")]
	[IntFieldDisplay("RovingRadius",    "Target Intervals Roving Radius",   1, 0, 10000, "targets")]
	public class RovingTargetsPerBlock : RandomizingIntProperty, ITargetsPerBlock
	{
		/// <summary>
		/// IntValue is the randomized count from the base class. By default it spans 4 to 6
		/// targets, which is 5 plus or minus a radius of 1.
		/// </summary>
		int ITargetsPerBlock.GetTargetsPerBlock()
		{
			return IntValue;
		}
	}
}
