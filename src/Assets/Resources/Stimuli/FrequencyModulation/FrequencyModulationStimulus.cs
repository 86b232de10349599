using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.FM
{
	/// <summary>
	/// Frequency Modulation stimulus, based on published work on the perceptual segregation of vowel sequences.
	/// Hyperparameters follow the configuration of that experiment. Roving and presentation strategies follow the robust polarity protocol.
	/// </summary>
	[PropertyChoiceTitle("Frequency Modulation", "FM")]
	public class FrequencyModulationStimulus : StimulusBase
	{
		/// <inheritdoc />
		public override SoundBase ConstructSound()
		{
			// Each call creates a fresh renderer that reads these properties on every build.
			// ModulationPresentation must return exactly two behaviors, one per channel. A zero
			// modulation rate drops modulation for that condition instead of dividing by zero.
			return new FrequencyModulationRenderer(this);
		}

		/// <summary>
		/// Gets and sets how long the stimulus will run for.
		/// </summary>
		[AppendSelection(typeof(FixedStimulusDuration), typeof(RovingStimulusDuration), typeof(ControlledStimulusDuration))]
		public ISimulusDuration StimulusDuration { get; set; }
		/// <summary>
		/// Gets and sets how the interaural modulation is handled. Some do not use reference-type modulation on the stimulus.
		/// </summary>
		[AppendSelection(typeof(OneEarFixedModulation), typeof(OneEarRandomizedModulation), typeof(BothEarsModulation))]
		public IModulationPresentation ModulationPresentation { get; set; }
		/// <summary>
		/// Gets and sets the modulation rate, in Hz. Hyperparameter, specific per trial.
		/// </summary>
		[AppendSelection(typeof(FixedFrequencyModulationRate), typeof(RovingFrequencyModulationRate), typeof(ControlledFrequencyModulationRate))]
		public IFrequencyModulationRate FrequencyModulationRate { get; set; }
		/// <summary>
		/// Gets and sets the modulation range, in Hz. Hyperparameter, specific per trial.
		/// </summary>
		[AppendSelection(typeof(FixedFrequencyModulationRange), typeof(RovingFrequencyModulationRange), typeof(ControlledFrequencyModulationRange))]
		public IFrequencyModulationRange FrequencyModulationRange { get; set; }
		/// <summary>
		/// Gets and sets the distribution and structure of the carrier tones and their respective frequencies. Hyperparameter, specific per trial.
		/// </summary>
		[AppendSelection(typeof(FixedSingleToneCarrierDistribution), typeof(RovingSingleToneCarrierDistribution), typeof(BandCarrierDistribution), typeof(NoiseCarrierDistribution), typeof(FixedHarmonicComplexCarrierDistribution), typeof(RovingHarmonicComplexCarrierDistribution))]
		public ICarrierDistribution CarrierDistribution { get; set; }
	}
}
