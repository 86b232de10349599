/*
 * Cuts a stream to a duration obtained from an ISimulusDuration choice by calling
 * GetStimulusDuration with true. That duration, a literal 0 as the second argument and the chosen
 * RMS behavior are passed to the Truncate extension.
 */
using UnityEngine;

using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Perception;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
	[PropertyChoiceTitle("Truncator")]
	[EnumDropdownDisplay("RMSBehavior","RMS Behavior", (int)TransformRMSBehavior.Passthrough, "GetRMSBehaviorChoices")]
	public class TruncatorTransform : TransformBase
	{
		[AppendSelection(typeof(FixedSimpleStimulusDuration), typeof(RovingStimulusDuration), typeof(ControlledSimpleStimulusDuration))]
		public ISimulusDuration StimulusDuration { get; set; }

		[DisplayInputField("RMSBehavior")]
		public TransformRMSBehavior RMSBehavior { get; set; }

		protected override IBGCStream ApplyTransform(IBGCStream inputStream)
		{
			return inputStream.Truncate(StimulusDuration.GetStimulusDuration(true), 0 , RMSBehavior);
		}
	}
}
