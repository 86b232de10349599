/*
 * Declares a single CRM sentence stimulus, set up through talker, callsign, number and color
 * selections. ConstructSound passes it to RandomCRMRenderer. GetHasRequiredModules returns false
 * only when the language reported by TalkerSelection has no CRM clips available.
 */
using UnityEngine;

using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.IO;
using RALNOFEN.Parameters;


namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle("CRM Sentence", "", ChoiceRenderingModifier.Plain)]
	[PropertyChoiceInfo("A simple CRM sentence.")]
	public class CRMSentenceStimulus : StimulusBase, ISpatialReleaseLanguageUser
	{
		[AppendSelection(typeof(CustomRandomSimpleTalker), typeof(FixedTalker))]
		public ITalkerSelection TalkerSelection {get; set;}
		[AppendSelection(typeof(CustomRandomSimpleCallsign), typeof(FixedCallsign))]
		public ICallsignSelection CallsignSelection {get; set;}
		[AppendSelection(typeof(CustomRandomSimpleNumberSelection), typeof(FixedNumberSelection))]
		public INumberSelection NumberSelection {get; set;}
		[AppendSelection(typeof(CustomRandomSimpleColorSelection), typeof(FixedColorSelection))]
		public IColorSelection ColorSelection {get; set;}
		
		public override SoundBase ConstructSound()
		{
			return new RandomCRMRenderer(this);
		}
		public override bool GetHasRequiredModules()
		{
			// Stops at the first language that is both used and unavailable; otherwise every
			// language passes.
			for (TalkerLanguage lang = TalkerLanguage.English; lang < TalkerLanguage.MAX; lang++)
			{
				if (GetUsesLanguage(lang) && !SpatialReleaseLibrary.GetCRMAvailable(lang))
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// A null TalkerSelection uses no language, so GetHasRequiredModules then returns true.
		/// </summary>
		public bool GetUsesLanguage(TalkerLanguage language)
		{
			return TalkerSelection != null && TalkerSelection.GetTalkerLanguage() == language;
		}
	}
}
