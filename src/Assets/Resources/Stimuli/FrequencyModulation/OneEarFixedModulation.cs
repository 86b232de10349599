using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.FM
{
	/// <summary>
	/// Modulation presentation that describes the Frequency Modulation presented onto one ear, and either nothing or standard FM onto the other, depending on the type of presentation. The selections for this presentation type include Ipsilateral, Contralateral (Inverted), and Contralateral (Diotic).
	/// Contralateral (Inverted) is the same as the Across-Ear protocol presentation while Ipsilateral is the same as the Simple FM protocol.
	/// </summary>
	[PropertyChoiceTitle("Fixed Lateralization", "")]
	[EnumDropdownDisplay("ModulationLateralization", "Modulation Lateralization", 0, "GetModulationLatChoices")]
	[EnumDropdownDisplay("Contralateral", "Contralateral Presentation", 0, "GetModulationContraLatChoices")]
	public class OneEarFixedModulation : StimulusPropertyGroup, IModulationPresentation
	{
		/// <summary>
		/// The channel to apply FM to.
		/// </summary>
		[DisplayInputField("ModulationLateralization")]
		public AudioChannel TargetChannel { get; set; }
		/// <summary>
		/// The type of stimulus to present to the other ear.
		/// </summary>
		[DisplayInputField("Contralateral")]
		public FMOtherEar OtherEar { get; set; }

		/// <summary>
		/// Handler for the ChoiceList supplier.
		/// </summary>
		/// <returns>A list of named choice values.</returns>
		public static List<ValueNamePair> GetModulationLatChoices()
		{
			// Only Left and Right are offered because GetBehavior uses the channel as an index
			// into a two-entry array.
			return new List<ValueNamePair>
			{
				new ValueNamePair((int) AudioChannel.Left, AudioChannel.Left.ToPresentationName()),
				new ValueNamePair((int) AudioChannel.Right, AudioChannel.Right.ToPresentationName())
			};
		}

		/// <summary>
		/// Handler for the ChoiceList supplier.
		/// </summary>
		/// <returns>A list of named choice values.</returns>
		public static List<ValueNamePair> GetModulationContraLatChoices()
		{
			// Reference plays the non-target modulation on the other ear; Silence mutes it.
			return new List<ValueNamePair>
			{
				new ValueNamePair((int) FMOtherEar.Reference, FMOtherEar.Reference.ToDisplayName()),
				new ValueNamePair((int) FMOtherEar.Silence, FMOtherEar.Silence.ToDisplayName())
			};
		}

		FMBehavior[] IModulationPresentation.GetBehavior()
		{
			var p = new FMBehavior[2];
			// This relies on the chosen channel casting to 0 or 1, with the other ear at 1 minus
			// that. Only the target ear follows the renderer's target flag; the other ear never
			// does.
			int tctn = (int) TargetChannel;
			int otn = 1 - tctn;
			p[tctn] = FMBehavior.Modulated;
			p[otn] = OtherEar == FMOtherEar.Silence ? FMBehavior.Silence : FMBehavior.Reference;
			return p;
		}
	}
}
