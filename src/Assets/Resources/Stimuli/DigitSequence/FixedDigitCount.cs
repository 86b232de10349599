/*
 * Supplies a constant digit count from the stored Value, and DigitSequenceRenderer uses it
 * unchanged as the length of every sequence.
 */
using RALNOFEN.Audio;
using RALNOFEN.Extensions;
using RALNOFEN.Parameters;
using UnityEngine;
using UnityEngine.Networking;

namespace Stimuli.DigitSequence
{
	[IntFieldDisplay("Value", "Digit Count", 3, 1, 20, "digits")]
	public class FixedDigitCount : SimpleValueStore<int>, IDigitCount
	{
		int IDigitCount.GetDigitCount()
		{
			return Value;
		}
	}
}
