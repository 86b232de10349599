using RALNOFEN.Parameters;
using Utils = RALNOFEN.Utility;

namespace Stimuli.REABXTask
{
	/// <summary>
	/// Number of target intervals per block is always the same.
	/// </summary>
	[IntFieldDisplay("Value", "Target Intervals",               5, 0, 10000, "targets")]
	public class FixedTargetsPerBlock : SimpleValueStore<int>, ITargetsPerBlock
	{
		/// <summary>
		/// Every block gets the stored Value, which defaults to 5 target intervals.
		/// </summary>
		int ITargetsPerBlock.GetTargetsPerBlock()
		{
			return Value;
		}
	}
}
