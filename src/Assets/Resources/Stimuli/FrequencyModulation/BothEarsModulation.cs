using System.Collections.Generic;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.FM
{
	/// <summary>
	/// Modulation presentation that describes the frequency modulation presented to both the left and the right ear. The selections for this presentation type include Inverted and Diotic.
	/// Inverted is the same as the Robust Polarity protocol presentation.
	/// </summary>
	[PropertyChoiceTitle("Binaural","")]
	[EnumDropdownDisplay("FMBothBehavior","Binaural Presentation", 1, "GetModulationBothChoices")]
	public class BothEarsModulation : StimulusPropertyGroup, IModulationPresentation
	{
		/// <summary>
		/// Gets the modulation type to be used.
		/// </summary>
		[DisplayInputField("FMBothBehavior")]
		public FMBothEarsModulation FMBothBehavior { get; set; }

		/// <summary>
		/// Handler for the ChoiceList supplier.
		/// </summary>
		/// <returns>A list of named choice values.</returns>
		public static List<ValueNamePair> GetModulationBothChoices()
		{
			// Only Inverted and Diotic are offered; MAX is never listed.
			return new List<ValueNamePair>
			{
				new ValueNamePair((int) FMBothEarsModulation.Inverted, FMBothEarsModulation.Inverted.ToDisplayName()),
				new ValueNamePair((int) FMBothEarsModulation.Diotic, FMBothEarsModulation.Diotic.ToDisplayName())
			};
		}

		/// <summary>
		/// Entries are per channel, index 0 then 1, as the renderer reads them. Inverted negates
		/// the target sweep on the second channel only.
		/// </summary>
		FMBehavior[] IModulationPresentation.GetBehavior()
		{
			switch (FMBothBehavior)
			{
				case FMBothEarsModulation.Diotic:
					// Both Modulated.
					return new FMBehavior[] {FMBehavior.Modulated, FMBehavior.Modulated};
				case FMBothEarsModulation.Inverted:
					// Both modulated but inverted by one of the ears.
					return new FMBehavior[] {FMBehavior.Modulated, FMBehavior.InverseModulated};
				// Unlisted values, MAX included, are logged and yield null.
				case FMBothEarsModulation.MAX:
				default:
					Debug.LogError($"Unexpected {nameof(FMBothEarsModulation)}: {FMBothBehavior}");
					break;
			}

			return null;
		}
	}
}
