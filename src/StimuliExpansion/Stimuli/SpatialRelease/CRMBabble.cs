/*
 * Builds a multi-talker babble by mixing several CRM sentence clips. CRMBabble holds the talker
 * count and four selection objects, and its ConstructSound passes itself to CRMBabbleRenderer. The
 * renderer's BuildBuffer fills one bag per selection, then draws a talker, color, callsign and
 * number for each track. For each track it fetches the clip from SpatialReleaseLibrary, windows it
 * and rotates it by a random fraction, then sums all clips. GetHasRequiredModules and
 * GetUsesLanguage together check that CRM clips exist for the talker selection's language.
 */
using System.Collections.Generic;

using UnityEngine;

using RALNOFEN.Audio;
using RALNOFEN.Audio.Envelopes;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Synthesis;
using RALNOFEN.Audio.Windowing;
using RALNOFEN.DataStructures.Generic;
using RALNOFEN.IO;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;

namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle("CRM Babble", "", ChoiceRenderingModifier.Plain)]
	[PropertyChoiceInfo("Babble generated from multiple CRM Sentences")]
	[IntFieldDisplay("TalkerCount", "Talker Count", 6, 1, 100, "")]
	public class CRMBabble : StimulusBase, ISpatialReleaseLanguageUser
	{
		[DisplayInputField("TalkerCount")]
		public int TalkerCount {get; set;}
		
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
			return new CRMBabbleRenderer(this);
		}
		public override bool GetHasRequiredModules()
		{
			// Walks every language below MAX and fails on the first one that is in use but has no
			// CRM clips available; a null TalkerSelection matches no language, so it passes.
			for (TalkerLanguage lang = TalkerLanguage.English; lang < TalkerLanguage.MAX; lang++)
			{
				if (GetUsesLanguage(lang) && !SpatialReleaseLibrary.GetCRMAvailable(lang))
				{
					return false;
				}
			}
			return true;
		}
		
		public bool GetUsesLanguage(TalkerLanguage language)
		{
			return TalkerSelection != null && TalkerSelection.GetTalkerLanguage() == language;
		}
	}

	public class CRMBabbleRenderer : SoundBase
	{
		private CRMBabble Stimulus {get {return stimBase as CRMBabble;}}
		/// <summary>
		/// The constructor does not call InitializeRandomizers; BuildBuffer makes its own generator
		/// instead.
		/// </summary>
		public CRMBabbleRenderer(CRMBabble stimulus) : base(stimulus)
		{
			
		}

		protected override IBGCStream BuildBuffer(bool target, int index)
		{
			// One local generator, seeded from CustomRandom, drives all four bags and every
			// rotation for this buffer, so a single seed fixes the whole babble.
			System.Random localRandomizer = new System.Random(CustomRandom.Next());
			
			DepletableBag<Talker> talkers = new DepletableBag<Talker>(Stimulus.TalkerSelection.GetTalkers(), true, localRandomizer);
			DepletableBag<SelectionColor> colors = new DepletableBag<SelectionColor>(Stimulus.ColorSelection.GetSelectionColors(), true, localRandomizer);
			DepletableBag<Callsign> callsigns = new DepletableBag<Callsign>(Stimulus.CallsignSelection.GetCallsigns(), true, localRandomizer);
			DepletableBag<SelectionNumber> numbers = new DepletableBag<SelectionNumber>(Stimulus.NumberSelection.GetSelectionNumbers(), true, localRandomizer);
			// The language is read once, so every track in the babble uses the same language.
			TalkerLanguage lang = Stimulus.TalkerSelection.GetTalkerLanguage();
			List<IBGCStream> inputStreams = new List<IBGCStream>();
			// One track and one clip per talker; the bags are popped once per iteration, so
			// TalkerCount sets how many draws each bag must supply.
			for (int i = 0; i < Stimulus.TalkerCount; i++)
			{
				var track = new SpatialReleaseTrackInfo() { enabled = true,
															talker = talkers.PopNext(),
															language = lang,
															color = colors.PopNext(),
															callsign = callsigns.PopNext(),
															number = numbers.PopNext(),
														};
				
				// Build the base sound
				var clipStream = SpatialReleaseLibrary.GetSRClip(track);
				// Window it to prevent clicking/popping
				clipStream = clipStream.Window(Function.Hamming, 2000);
				// Randomly move it temporally so there isn't a perceivable pattern when the mixed.

				clipStream = clipStream.CyclicalRotateRatio(localRandomizer.NextDouble());
				
				// Each clip is added after windowing and rotation, so the StreamAdder mixes
				// TalkerCount independently offset sentences.
				inputStreams.Add(clipStream);
			}
			// combine and return
			return new StreamAdder(inputStreams);
		}
	}
}
