/*
 * Places a mono stream at an angle by passing the offset in degrees from SpatialOffset to the
 * Spatialize extension. Input with any channel count other than one throws a
 * ParameterizedCompositionException naming this group's path, and this check happens before the
 * offset is read.
 */
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Exceptions;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Perception;

using UnityEngine;

namespace Stimuli.Transforms
{
	[PropertyChoiceTitle("Spatializer")]
	[PropertyChoiceInfo("Spatializes the underlying stimulus to the specified offset relative to Forward.  Positive offset angles result in spatial offsets right of forward.")]
	public class SpatializationTransform : TransformBase
	{
		[AppendSelection(typeof(FixedSpatialOffset), typeof(RovingSpatialOffset), typeof(ControlledSpatialOffset))]
		public ISpatialOffset SpatialOffset { get; set; }

		protected override IBGCStream ApplyTransform(IBGCStream inputStream)
		{
			if (inputStream.Channels != 1)
				throw new ParameterizedCompositionException($"Spatializer only works on mono streams.  Input stream has {inputStream.Channels} channels.", this.GetGroupPath());
			return inputStream.Spatialize(SpatialOffset.GetOffset());
		}
	}
}
