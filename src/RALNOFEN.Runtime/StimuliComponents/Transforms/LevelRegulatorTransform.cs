/*
 * Scales a stream toward the level supplied by StimulusLevel, capped by the renderer's safety
 * limit. Four level sources can be chosen for StimulusLevel.
 */
using System;

using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Perception;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
	[PropertyChoiceTitle("Level Regulator")]
	[PropertyChoiceInfo("Level Regulator Transforms scale the stream's RMS to match the requested level (dB SPL).  If the underlying stimulus provides the RMS Level, it is not recalculated.  For example, by default a Sine wave with a Ramp will not be scaled considering the ramp since windowing does not force a recalculation of the RMS level.  Level Regulation after Spatialization will scale the stimulus based on the Pre-Spatialization RMS Level")]
	public class LevelRegulatorTransform : TransformBase
	{
		[AppendSelection(typeof(FixedStimulusLevel), typeof(RovingStimulusLevel), typeof(ControlledStimulusLevel), typeof(DichoticStimulusLevel))]
		public IStimulusLevel StimulusLevel { get; set; }

		protected override IBGCStream ApplyTransform(IBGCStream inputStream)
		{
			// A dichotic level supplies one target per channel through GetStimulusLevels. Any
			// other level supplies a single target through GetStimulusLevel. Both branches pass
			// the static StimulusCollectionRenderer.cachedSafetyLimit as it stands at call time.
			if (StimulusLevel.IsDichotic())
			{
				return inputStream.Normalize(StimulusLevel.GetStimulusLevels(), StimulusCollectionRenderer.cachedSafetyLimit);
			}
			return inputStream.Normalize(StimulusLevel.GetStimulusLevel(), StimulusCollectionRenderer.cachedSafetyLimit);
		}
	}
}
