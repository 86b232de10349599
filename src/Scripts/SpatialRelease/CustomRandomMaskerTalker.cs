/*
 * Lets the user tick which of the eight talkers may be a masker and draws one at random from that
 * subset, optionally leaving out the talkers already held by the target track and the other
 * masking track. The pick is cached in _talker and returned unchanged by later GenerateTalker
 * calls until InitiatePhase clears it, with Talker.MAX meaning no pick yet. Once a talker exists,
 * the language comes from the TalkerLanguage setting rather than from any track.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle("Custom Random Talker")]
	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.PanelCreation, "GenFreq23")]
	[BoolDisplay("EnforceExclusivity", "Enforce Talker Exclusivity", true)]
	[BoolDisplay("Talker0", "Talker 0 (Male)", true)]
	[BoolDisplay("Talker1", "Talker 1 (Male)", true)]
	[BoolDisplay("Talker2", "Talker 2 (Male)", true)]
	[BoolDisplay("Talker3", "Talker 3 (Male)", true)]
	[BoolDisplay("Talker4", "Talker 4 (Female)", true)]
	[BoolDisplay("Talker5", "Talker 5 (Female)", true)]
	[BoolDisplay("Talker6", "Talker 6 (Female)", true)]
	[BoolDisplay("Talker7", "Talker 7 (Female)", true)]
	[EnumDropdownDisplay("TalkerLanguage", "Language", (int)TalkerLanguage.English, "GetLanguages")]
	public class CustomRandomMaskerTalker : RandomizingStimulusPropertyGroup, IMaskerTalkerSelection
	{
		#region DISPLAYED FIELDS

		[DisplayInputField("GenerationFrequency")]
		public GenerationPhase GenerationFrequency { get; set; }

		[DisplayInputField("EnforceExclusivity")]
		public bool EnforceExclusivity { get; set; }

		[DisplayInputField("Talker0")]
		public bool Talker0 { get => Talkers[(int)Talker._0]; set => Talkers[(int)Talker._0] = value; }
		[DisplayInputField("Talker1")]
		public bool Talker1 { get => Talkers[(int)Talker._1]; set => Talkers[(int)Talker._1] = value; }
		[DisplayInputField("Talker2")]
		public bool Talker2 { get => Talkers[(int)Talker._2]; set => Talkers[(int)Talker._2] = value; }
		[DisplayInputField("Talker3")]
		public bool Talker3 { get => Talkers[(int)Talker._3]; set => Talkers[(int)Talker._3] = value; }
		[DisplayInputField("Talker4")]
		public bool Talker4 { get => Talkers[(int)Talker._4]; set => Talkers[(int)Talker._4] = value; }
		[DisplayInputField("Talker5")]
		public bool Talker5 { get => Talkers[(int)Talker._5]; set => Talkers[(int)Talker._5] = value; }
		[DisplayInputField("Talker6")]
		public bool Talker6 { get => Talkers[(int)Talker._6]; set => Talkers[(int)Talker._6] = value; }
		[DisplayInputField("Talker7")]
		public bool Talker7 { get => Talkers[(int)Talker._7]; set => Talkers[(int)Talker._7] = value; }

		[DisplayInputField("TalkerLanguage")]
		public TalkerLanguage TalkerLanguage { get; set; }

		#endregion

		/// <summary>
		/// One flag per talker, indexed by the Talker value; the Talker0–Talker7 properties read
		/// and write these slots, and GetTalkers scans them in ascending order.
		/// </summary>
		private readonly bool[] Talkers = new bool[(int)Talker.MAX];

		/// <summary>
		/// Dropdown options for the TalkerLanguage field; the class attribute refers to this method
		/// by the name "GetLanguages".
		/// </summary>
		public static List<ValueNamePair> GetLanguages()
		{
			return new List<ValueNamePair>
			{
				new ValueNamePair((int)TalkerLanguage.English, TalkerLanguage.English.ToDisplayName()),
				new ValueNamePair((int)TalkerLanguage.Spanish, TalkerLanguage.Spanish.ToDisplayName())
			};
		}

		/// <summary>
		/// Talker.MAX marks that nothing has been chosen in the current generation window.
		/// </summary>
		private Talker _talker = Talker.MAX;

		private List<Talker> GetTalkers()
		{
			var talkers = new List<Talker>();
			for (var talker = Talker._0; talker < Talker.MAX; talker++)
			{
				if (Talkers[(int)talker])
				{
					talkers.Add(talker);
				}
			}
			return talkers;
		}

		public override void InitiatePhase(GenerationPhase phase)
		{
			switch (phase)
			{
				// A new stimulus always discards the previous pick.
				case GenerationPhase.StimulusCreation:
				{
					_talker = Talker.MAX;
					break;
				}
				case GenerationPhase.PanelCreation:
				{
					// A panel boundary clears the pick only when GenerationFrequency is set to
					// PanelCreation; otherwise the cached talker survives it.
					if (phase != GenerationFrequency)
					{
						break;
					}
					_talker = Talker.MAX;
					break;
				}
				case GenerationPhase.SequenceCreation:
				case GenerationPhase.RunCreation:
				{
					// Nothing to do
					break;
				}
				default:
				{
					UnityEngine.Debug.LogError($"Unexpected GenerationPhase value: {phase}");
					break;
				}
			}
		}

		Talker IMaskerTalkerSelection.GenerateTalker(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack)
		{
			// Returning the cached pick keeps repeated calls within one window consistent.
			if (_talker != Talker.MAX)
			{
				return _talker;
			}

			var talkers = GetTalkers();
			// List.Remove drops the first match and does nothing when the value is absent, e.g.
			// when a track still holds MAX. Example: ticked 0, 1 and 4 with target on 1 and masker
			// on 4 leaves only 0.
			if (EnforceExclusivity)
			{
				talkers.Remove(targetTrack.GetTalker());
				talkers.Remove(maskingTrack.GetTalker());
			}

			// An empty candidate list yields Talker.MAX, so nothing is cached and the next call
			// draws again.
			_talker = talkers.GetRandomElement(Randomizer);
			return _talker;
		}

		Talker IMaskerTalkerSelection.GetTalker()
		{
			return _talker;
		}

		TalkerLanguage IMaskerTalkerSelection.GetTalkerLanguage()
		{
			// Reports MAX until a talker has been picked, so callers never get a language without
			// a talker.
			return _talker == Talker.MAX ? TalkerLanguage.MAX : TalkerLanguage;
		}
	}
}
