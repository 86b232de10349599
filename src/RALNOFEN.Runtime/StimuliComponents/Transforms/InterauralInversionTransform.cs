/*
 * Inverts the right channel's waveform by wrapping the stream in a normalizer with factors 1.0 and
 * -1.0. Mono input takes the mono variant of the filter.
 */
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
	[PropertyChoiceTitle("Interaural Inverter")]
	[PropertyChoiceInfo("Inverts the waveform of the right channel.")]
	public class InterauralInversionTransform : TransformBase
	{
		protected override IBGCStream ApplyTransform(IBGCStream inputStream)
		{
			if(inputStream.Channels == 1){
				return new NormalizerMonoFilter(inputStream, 1.0, -1.0);
			}
			return new NormalizerFilter(inputStream, 1.0, -1.0);
		}
	}
}
