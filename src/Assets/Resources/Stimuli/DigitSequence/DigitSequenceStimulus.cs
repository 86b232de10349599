using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.DigitSequence
{
	/// <summary>
	/// Stimulus that was originally reimplemented from the robust polarity sequence protocol.
	/// </summary>
	[PropertyChoiceTitle("Digit Sequence", "")]
	[BoolDisplay("MinimizeDuplication", "Minimize Duplication", true)]
	public class DigitSequenceStimulus : StimulusBase
	{
		/// <inheritdoc />
		public override SoundBase ConstructSound()
		{
			// Each call creates a new renderer with its own digit bag and its own recorded
			// sequence.
			return new DigitSequenceRenderer(this);
		}
		
		/// <summary>
		/// Gets or sets the number of digits to include in each number sequence being presented.
		/// </summary>
		[AppendSelection(typeof(FixedDigitCount), typeof(RovingDigitCount), typeof(ControlledDigitCount))]
		public IDigitCount DigitCount { get; set; }
		/// <summary>
		/// Determines how the space between stimuli in the sequence will be constructed.
		/// </summary>
		[AppendSelection(typeof(FixedInterDigitInterval), typeof(RovingInterDigitInterval))]
		public IInterDigitInterval InterDigitInterval { get; set; }
		/// <summary>
		/// Gets or sets the flag indicating whether each digit should repeat as little as possible. Otherwise, digits may repeat indefinitely.
		/// </summary>
		[DisplayInputField("MinimizeDuplication")]
		public bool MinimizeDuplication { get; set; }

		/// <inheritdoc />
		public override bool GetHasRequiredModules()
		{
			// Reports false until Digit_01 and Digit_02 exist on disk;
			// DigitSequenceLibrary.DownloadDigits puts them there.
			return DigitSequenceLibrary.GetDigitsAvailable();
		}
	}
}
