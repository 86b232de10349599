using RALNOFEN.Audio;
using RALNOFEN.Extensions;
using RALNOFEN.Parameters;
using UnityEngine;
using UnityEngine.Networking;

namespace Stimuli.DigitSequence
{
	/// <summary>
	/// Implementer of a fixed (non-roving or controlled) duration, in seconds.
	/// </summary>
	[DoubleFieldDisplay("Value", "Duration", 500.0, 0.0, 10000.0, "ms")]
	public class FixedInterDigitInterval : SimpleValueStore<double>, IInterDigitInterval
	{
		/// <summary>
		/// Value is in milliseconds and the result is in seconds, so 500 ms gives 0.5.
		/// </summary>
		double IInterDigitInterval.GetDuration()
		{
			return 0.001 * Value;
		}
	}
}
