/*
 * Draws a masker talker uniformly from all talkers below MAX, optionally leaving out those held by
 * the target track and the other masking track. The language is taken from the target track at the
 * moment of the draw. Both values are cached until InitiatePhase clears them, with MAX meaning not
 * chosen.
 */
using System;
using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle("Random Talker")]
	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.PanelCreation, "GenFreq23")]
	[BoolDisplay("EnforceExclusivity", "Enforce Talker Exclusivity", true)]
	public class RandomMaskerTalker : RandomizingStimulusPropertyGroup, IMaskerTalkerSelection
	{
		#region DISPLAYED FIELDS
		[DisplayInputField("GenerationFrequency")]
		public GenerationPhase GenerationFrequency { get; set; }

		[DisplayInputField("EnforceExclusivity")]
		public bool EnforceExclusivity { get; set; }
		#endregion

		private Talker _talker = Talker.MAX;
		/// <summary>
		/// Copied from the target track in GenerateTalker instead of being configured here.
		/// </summary>
		private TalkerLanguage _talkerLanguage = TalkerLanguage.MAX;

		public override void InitiatePhase(GenerationPhase phase)
		{
			switch (phase)
			{
				case GenerationPhase.StimulusCreation:
				{
					_talker = Talker.MAX;
					_talkerLanguage = TalkerLanguage.MAX;
					break;
				}
				// A panel boundary clears the cache only when GenerationFrequency is
				// PanelCreation; a new stimulus always clears it.
				case GenerationPhase.PanelCreation:
				{
					if (phase != GenerationFrequency)
					{
						break;
					}
					_talker = Talker.MAX;
					_talkerLanguage = TalkerLanguage.MAX;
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

		private List<Talker> GetTalkers()
		{
			var talkers = new List<Talker>();
			for (var talker = Talker._0; talker < Talker.MAX; talker++)
			{
				talkers.Add(talker);
			}
			return talkers;
		}

		Talker IMaskerTalkerSelection.GenerateTalker(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack)
		{
			if (_talker != Talker.MAX)
			{
				return _talker;
			}

			var talkers = GetTalkers();
			// Example: with the target on _2 and the masker on _5, the candidates become _0, _1,
			// _3, _4, _6 and _7; a track still on MAX removes nothing.
			if (EnforceExclusivity)
			{
				talkers.Remove(targetTrack.GetTalker());
				talkers.Remove(maskingTrack.GetTalker());
			}

			_talker = talkers.GetRandomElement(Randomizer);
			// The target's language is frozen together with the pick, so later target changes do
			// not affect it until the next reset.
			_talkerLanguage = targetTrack.GetTalkerLanguage();
			return _talker;
		}

		Talker IMaskerTalkerSelection.GetTalker()
		{
			return _talker;
		}

		TalkerLanguage IMaskerTalkerSelection.GetTalkerLanguage()
		{
			return _talker == Talker.MAX ? TalkerLanguage.MAX : _talkerLanguage;
		}
	}
}
