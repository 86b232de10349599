/*
 * Supplies the digit count from an adaptively controlled integer property, and
 * DigitSequenceRenderer.BuildBuffer uses the result as the length of each generated sequence.
 */
using RALNOFEN.Audio;
using RALNOFEN.Extensions;
using RALNOFEN.Parameters;
using UnityEngine;
using UnityEngine.Networking;

namespace Stimuli.DigitSequence
{
	[IntFieldDisplay("BaseValue", "Base Digit Count", 3, 1, 20, "digits")]
	[IntFieldDisplay("Min", "Minimum Digit Count", 1, 1, 20, "digits")]
	[IntFieldDisplay("Max", "Maximum Digit Count", 20, 1, 20, "digits")]
	public class ControlledDigitCount : ControlledSimpleIntProperty, IDigitCount
	{
		int IDigitCount.GetDigitCount()
		{
			return GetValue();
		}
	}
}
