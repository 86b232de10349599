/*
 * Defines the dichotic sentences stimulus with separate transform settings for track A and track
 * B, builds a DichoticSentencesRenderer for it, and reports its module as present when the
 * sentence files exist.
 */
using RALNOFEN.Parameters;

namespace Stimuli.DichoticSentences
{
	[RALNOFEN.Parameters.PropertyChoiceTitleAttribute("Dichotic Sentences", "DichoticSentences", RALNOFEN.Parameters.ChoiceRenderingModifier.None)]
	public class DichoticSentencesStimulus : StimulusBase
	{
		[AppendSelection(typeof(DichoticTrack))]
		[PropertyGroupTitle("Track A", "")]
		public IDichoticTrack TrackAProperties { get; set; }

		[AppendSelection(typeof(DichoticTrack))]
		[PropertyGroupTitle("Track B", "")]
		public IDichoticTrack TrackBProperties { get; set; }

		public override SoundBase ConstructSound()
		{
			return new DichoticSentencesRenderer(this);
		}

		public override bool GetHasRequiredModules()
		{
			return DichoticSentencesLibrary.GetDichoticSentencesAvailable();
		}

		public override bool HasLevelRegulation()
		{
			// Level counts as regulated if the base class says so, or if both tracks regulate
			// their own level.
			return base.HasLevelRegulation() || (TrackAProperties.HasLevelRegulation() && TrackBProperties.HasLevelRegulation());
		}
	}
}
