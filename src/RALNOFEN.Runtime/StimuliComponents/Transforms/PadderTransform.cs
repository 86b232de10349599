/*
 * Hands padding entirely to the chosen IPaddingStrategy, either by-duration or to-duration, and
 * forwards the selected RMS behavior. PaddingStrategy must be set before ApplyTransform runs.
 */
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Perception;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
	[PropertyChoiceTitle("Padder")]
	[EnumDropdownDisplay("RMSBehavior","RMS Behavior", (int)TransformRMSBehavior.Passthrough, "GetRMSBehaviorChoices")]
	public class PadderTransform : TransformBase
	{
		[AppendSelection(typeof(PadByStrategy), typeof(PadToStrategy))]
		public IPaddingStrategy PaddingStrategy { get; set; }

		[DisplayInputField("RMSBehavior")]
		public TransformRMSBehavior RMSBehavior { get; set; }

		protected override IBGCStream ApplyTransform(IBGCStream inputStream)
		{
			return PaddingStrategy.ApplyPadding(inputStream, this.RMSBehavior);
		}
	}
}
