/*
 * Applies amplitude modulation the plain way: the modulator's single envelope is applied to the
 * whole input stream, with no per-channel split or inversion.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using Utils = RALNOFEN.Utility;

namespace Stimuli.Transforms.AmplitudeModulation
{
	/// <summary>
	/// Simple amplitude modulation system.
	/// </summary>
	[PropertyChoiceTitle("Standard Modulator", "")]
	[PropertyChoiceInfo("Amplitude modulation with no additional features")]
	public class StandardModulator : StimulusPropertyGroup, IModulatorFeature
	{
		IBGCStream IModulatorFeature.ApplyModulator(IBGCStream inputStream, IAmplitudeModulator modulator)
		{
			return inputStream.ApplyEnvelope(modulator.GetEnvelope()); // classic apply
		}
	}
}
