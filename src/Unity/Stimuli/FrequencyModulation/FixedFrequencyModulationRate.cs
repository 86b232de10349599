/*
 * Supplies a stored modulation rate in Hz and passes the target flag to the value store, so target
 * and standard requests may return different values.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.FM
{
	[DoubleFieldDisplay("Value", "Modulation Rate", 2.0, 0.0, 100000.0, "Hz")]
	[DoubleFieldDisplay("StandardValue", "Standard Modulation Rate", 2.0, 0.0, 100000.0, "Hz")]
	public class FixedFrequencyModulationRate : SimpleDoubleValueStore, IFrequencyModulationRate
	{
		double IFrequencyModulationRate.GetFrequencyModulationRate(bool target)
		{
			return GetValue(target);
		}
	}
}
