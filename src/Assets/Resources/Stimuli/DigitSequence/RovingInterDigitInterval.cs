/*
 * Supplies a randomized pause between digits. The interval is drawn by the randomizing base class
 * from fields entered in milliseconds, and DigitSequenceRenderer turns it into a run of silent
 * samples.
 */
using RALNOFEN.Audio;
using RALNOFEN.Extensions;
using RALNOFEN.Parameters;
using UnityEngine;
using UnityEngine.Networking;

namespace Stimuli.DigitSequence
{
	/// <summary>
	/// Implementer of a roving duration, in seconds.
	/// </summary>
	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq023")]
	[DoubleFieldDisplay("LowerBound", "Duration Lower Bound", 300.0, 0.0, 10000.0, "ms")]
	[DoubleFieldDisplay("UpperBound", "Duration Upper Bound", 700.0, 0.0, 10000.0, "ms")]
	[DoubleFieldDisplay("CentralValue", "Duration Central Value", 500.0, 0.0, 10000.0, "ms")]
	[DoubleFieldDisplay("RovingRadius", "Duration Roving Radius", 200.0, 0.0, 10000.0, "ms")]
	[DoubleFieldDisplay("RovingRadialFactor", "Duration Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
	public class RovingInterDigitInterval : RandomizingDoubleProperty, IInterDigitInterval
	{
		double IInterDigitInterval.GetDuration()
		{
			// Multiplying by 0.001 converts milliseconds to seconds, so a drawn 500 ms becomes 0.5
			// s, which the renderer scales by a 44100 Hz sampling rate into 22050 silent samples.
			return 0.001 * DoubleValue;
		}
	}
}
