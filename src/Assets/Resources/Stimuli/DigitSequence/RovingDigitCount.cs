/*
 * Supplies a randomized digit count by returning the integer drawn by the randomizing base class
 * as it is. DigitSequenceRenderer reads it as the sequence length each time BuildBuffer runs.
 */
using RALNOFEN.Audio;
using RALNOFEN.Extensions;
using RALNOFEN.Parameters;
using UnityEngine;
using UnityEngine.Networking;

namespace Stimuli.DigitSequence
{
	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
	[IntFieldDisplay("LowerBound", "Digit Count Lower Bound", 2, 1, 20, "digits")]
	[IntFieldDisplay("UpperBound", "Digit Count Upper Bound", 4, 1, 20, "digits")]
	[IntFieldDisplay("CentralValue", "Digit Count Central Value", 1, 1, 20, "digits")]
	[IntFieldDisplay("RovingRadius", "Digit Count Roving Radius", 3, 0, 20, "digits")]
	public class RovingDigitCount : RandomizingIntProperty, IDigitCount
	{
		int IDigitCount.GetDigitCount()
		{
			return IntValue;
		}
	}
}
