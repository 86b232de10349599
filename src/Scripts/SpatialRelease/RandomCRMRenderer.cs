/*
 * Renders one CRM sentence by reading the talker, language, color, callsign and number already
 * chosen on its stimulus and loading the matching prepared clip through SpatialReleaseLibrary.
 */
using RALNOFEN.Audio;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
	public class RandomCRMRenderer : SoundBase 
	{
		private CRMSentenceStimulus Stimulus => stimBase as CRMSentenceStimulus;

		public RandomCRMRenderer(CRMSentenceStimulus stimulus) : base(stimulus)
		{
		}

		/// <summary>
		/// Only Get accessors are used, so every selection must be generated before the buffer is
		/// built.
		/// </summary>
		protected override IBGCStream BuildBuffer(bool target, int index)
		{
			var trackInfo = new SpatialReleaseTrackInfo
			{
				enabled = true,
				talker = Stimulus.TalkerSelection.GetTalker(), 
				language = Stimulus.TalkerSelection.GetTalkerLanguage(),
				color = Stimulus.ColorSelection.GetSelectionColor(),
				callsign = Stimulus.CallsignSelection.GetCallsign(),
				number = Stimulus.NumberSelection.GetSelectionNumber()
			};
			return SpatialReleaseLibrary.GetSRClip(trackInfo);
		}
	}
}
