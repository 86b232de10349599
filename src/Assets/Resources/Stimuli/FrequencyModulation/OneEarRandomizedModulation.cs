using System.Collections.Generic;
using System.Threading;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.FM
{
	/// <summary>
	/// Modulation presentation that describes the Frequency Modulation presented onto one randomized ear, and either nothing or standard FM onto the other, depending on the type of presentation. The selections for this presentation type include Ipsilateral and Contralateral (Inverted).
	/// </summary>
	[PropertyChoiceTitle("Randomized Lateralization", "")]
	[EnumDropdownDisplay("Contralateral", "Contralateral Presentation", 0, "GetModulationContraLatChoices")]
	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq123")]
	public class OneEarRandomizedModulation : RandomizingStimulusPropertyGroup, IModulationPresentation
	{
		/// <summary>
		/// Each thread starts at Both until its own Thread phase draws a channel.
		/// </summary>
		private ThreadLocal<AudioChannel> _threadLocalAudioChannel = new ThreadLocal<AudioChannel>(() => AudioChannel.Both);
		private AudioChannel _audioChannel;

		/// <summary>
		/// Controls when a random ear will be selected to the be target.
		/// </summary>
		[DisplayInputField("GenerationFrequency")]
		public GenerationPhase GenerationFrequency { get; set; }
		/// <summary>
		/// The type of stimulus to present to the other ear.
		/// </summary>
		[DisplayInputField("Contralateral")]
		public FMOtherEar OtherEar { get; set; }

		/// <summary>
		/// Storage depends on GenerationFrequency. Stimulus draws afresh on every read and ignores
		/// writes, Thread keeps one channel per thread, and Playback and Trial share one field.
		/// </summary>
		private AudioChannel AudioChannel
		{
			get
			{
				switch (GenerationFrequency)
				{
					case GenerationPhase.Stimulus:
						return GetRandomValue();
					case GenerationPhase.Thread:
						return _threadLocalAudioChannel.Value;
					case GenerationPhase.Playback:
					case GenerationPhase.Trial:
						return _audioChannel;
					default:
						Debug.LogError($"Unexpected {nameof(GenerationPhase)}: {GenerationFrequency}");
						return _audioChannel;
				}
			}
			set
			{
				switch (GenerationFrequency)
				{
					case GenerationPhase.Thread:
						_threadLocalAudioChannel.Value = value;
						break;
					case GenerationPhase.Playback:
					case GenerationPhase.Trial:
						_audioChannel = value;
						break;
					case GenerationPhase.Stimulus:
						break;
					default:
						Debug.LogError($"Unexpected {nameof(GenerationPhase)}: {GenerationFrequency}");
						_audioChannel = value;
						break;
				}
			}
		}

		private AudioChannel GetRandomValue()
		{
			return (AudioChannel) Randomizer.Next(0, 2);
		}

		/// <inheritdoc/>
		public override void InitiatePhase(GenerationPhase phase)
		{
			// Playback always redraws, whatever GenerationFrequency is; Thread and Trial redraw
			// only when they match it.
			switch (phase)
			{
				case GenerationPhase.Playback:
					AudioChannel = GetRandomValue();
					break;
				case GenerationPhase.Thread:
				case GenerationPhase.Trial:
					if(phase != GenerationFrequency)
						break;
					AudioChannel = GetRandomValue();
					break;
				// Stimulus-level draws happen on read, not here.
				case GenerationPhase.Stimulus:
					break;
				default:
					Debug.LogError($"Unexpected {nameof(GenerationPhase)}: {phase}");
					break;
			}
		}

		/// <summary>
		/// Handler for the ChoiceList supplier.
		/// </summary>
		/// <returns>A list of named choice values.</returns>
		public static List<ValueNamePair> GetModulationContraLatChoices()
		{
			return new List<ValueNamePair>
			{
				new ValueNamePair((int) FMOtherEar.Reference, FMOtherEar.Reference.ToDisplayName()),
				new ValueNamePair((int) FMOtherEar.Silence, FMOtherEar.Silence.ToDisplayName())
			};
		}

		FMBehavior[] IModulationPresentation.GetBehavior()
		{
			var p = new FMBehavior[2];
			// The channel is read once because under the Stimulus phase each read draws a new one,
			// and both entries must come from the same value.
			var tctn = (int)AudioChannel;
			int otn = 1 - tctn;
			p[tctn] = FMBehavior.Modulated;
			p[otn] = OtherEar == FMOtherEar.Silence ? FMBehavior.Silence : FMBehavior.Reference;
			return p;
		}
	}
}
