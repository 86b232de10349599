/*
 * Declares the selectable parameter types that configure stimulus generation: randomized swipe
 * directions and leading ears, the Space Race Pipes task settings, single-level and dichotic
 * presentation levels, and audio transforms (amplitude modulation, delay, biquad and FIR
 * filtering, ITD injection). The display attributes on each class describe editor fields, and
 * AppendSelection lists the concrete types a property may hold. Randomizing types keep a cached
 * value that InitiatePhase refreshes at the start of a generation phase. Their getters either
 * return that cached value or draw a new one on every read, depending on the GenerationFrequency
 * setting. Transforms pass each input stream to a chosen strategy or filter routine and return the
 * result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RALNOFEN.Parameters;
using Stimuli;
using Stimuli.Transforms.Filters;

namespace Stimuli {
	/// <summary>
	/// Picks a swipe target at random along one axis. Orientation chooses Up/Down or Left/Right,
	/// and GenerationFrequency decides whether a new pick is made on every read or held between
	/// phases.
	/// </summary>
	[PropertyChoiceTitle("Random", "", ChoiceRenderingModifier.NONE)]
	[EnumDropdownDisplayAttribute("GenerationFrequency", "Generation Frequency", 3, "GenFreqBlock123")]
	[EnumDropdownDisplayAttribute("Orientation", "Orientation", 1, "OrientationChoices")]
	public class RandomSwipeDirection
	:
		RandomizingStimulusPropertyGroup,
		ISwipeTargetDirection
	{
		/// <summary>
		/// Cached pick that InitiatePhase refreshes. Until the first refresh it holds the enum's
		/// default value.
		/// </summary>
		private SwipeTargetDirection _direction = default(SwipeTargetDirection);
		[DisplayInputField("GenerationFrequency")]
		public GenerationPhase GenerationFrequency { get;set; }
		[DisplayInputField("Orientation")]
		public SwipeOrientation Orientation { get;set; }

		/// <summary>
		/// With TRIAL, every read draws a new direction and _direction is ignored. With VALIDATION
		/// or MISC, reads return the value cached by the last matching InitiatePhase call.
		/// </summary>
		private SwipeTargetDirection Direction {
			get {
				switch(GenerationFrequency) {
					case GenerationPhase.TRIAL: {
						return GetRandomValue();
					}
					// Example: with GenerationFrequency = VALIDATION, InitiatePhase(VALIDATION)
					// draws Up, and every read returns Up until the next VALIDATION or MISC phase
					// redraws it.
					case GenerationPhase.VALIDATION:
					case GenerationPhase.MISC: {
						return _direction;
					}
					// NONE is not a valid setting for this class. It logs an error and falls back
					// to the cached value rather than throwing.
					case GenerationPhase.NONE:
					default: {
						Debug.LogError($"Unexpected GenerationPhase value: {GenerationFrequency}");
						return _direction;
					}
				}
			}
		}

		/// <summary>
		/// Draws a direction on the chosen axis from Randomizer.NextDouble(). A draw below 0.5
		/// gives the first direction (Up or Left), and any other draw gives the second.
		/// </summary>
		private SwipeTargetDirection GetRandomValue() {
			switch(Orientation) {
				case SwipeOrientation.UpDown: {
					return (Randomizer.NextDouble() < 0.5) ? SwipeTargetDirection.Up : SwipeTargetDirection.Down;
				}
				case SwipeOrientation.LeftRight: {
					return (Randomizer.NextDouble() < 0.5) ? SwipeTargetDirection.Left : SwipeTargetDirection.Right;
				}
				// An unknown orientation is logged, and Left is returned so callers still get a
				// usable direction.
				default: {
					Debug.LogError($"Unexpected SwipeOrientation: {Orientation}");
					return SwipeTargetDirection.Left;
				}
			}
		}

		/// <summary>
		/// Called as a generation phase begins. It refreshes the cached direction only for phases
		/// whose value is held, not for phases that draw on every read.
		/// </summary>
		public override void InitiatePhase(GenerationPhase phase) {
			switch(phase) {
				case GenerationPhase.VALIDATION: {
					// A VALIDATION phase redraws only when VALIDATION is the configured frequency,
					// so the value stays fixed across validation runs of other frequencies.
					if(phase == GenerationFrequency) {
						_direction = GetRandomValue();
					}
					return;
				}
				// MISC redraws whatever GenerationFrequency is. This also replaces a value cached
				// during a VALIDATION phase.
				case GenerationPhase.MISC: {
					_direction = GetRandomValue();
					return;
				}
				case GenerationPhase.NONE: {
					return;
				}
				// No caching is needed for TRIAL, because Direction already draws a new value on
				// each read in that mode.
				case GenerationPhase.TRIAL: {
					return;
				}
				default: {
					Debug.LogError($"Unexpected GenerationPhase value: {phase}");
					return;
				}
			}
		}

		/// <summary>
		/// Supplies the dropdown entries named by the "OrientationChoices" attribute argument. Each
		/// entry pairs the enum's integer value with its display name.
		/// </summary>
		public static List<ValueNamePair> OrientationChoices() {
			return (List<ValueNamePair>) new List<ValueNamePair>() {
				new ValueNamePair((int) SwipeOrientation.LeftRight, SwipeOrientation.LeftRight.ToDisplayName())
				, new ValueNamePair((int) SwipeOrientation.UpDown, SwipeOrientation.UpDown.ToDisplayName())
			};
		}

		/// <summary>
		/// The only public way to reach the result. It goes through Direction, so the
		/// GenerationFrequency rules above apply to every call.
		/// </summary>
		SwipeTargetDirection ISwipeTargetDirection.GetTargetSwipeDirection() {
			return Direction;
		}
	}
	/// <summary>
	/// Holds the Space Race Pipes task settings. Each getter below returns its stored property
	/// unchanged, so any validation must happen where these values are read.
	/// </summary>
	[PropertyChoiceTitle("Space Race Pipes", "", ChoiceRenderingModifier.NONE)]
	[IntFieldDisplay("NumberOfRaces", "Number of Races", 3, int.MinValue, int.MaxValue, "")]
	[BoolDisplay("UseColocatedBoards", "Use Colocated Boards", true)]
	[BoolDisplay("UseSeparatedBoards", "Use Separated Boards", true)]
	[BoolDisplay("EnableTutorialRace", "Enable Tutorial Race", false)]
	[BoolDisplay("EnableListenButton", "Enable Listen Button", true)]
	[BoolDisplay("EnableDistractors", "Enable Distractors", false)]
	[BoolDisplay("EnableDistractionSynchronization", "Enable Distraction Synchronization", false)]
	public class SpaceRacePipes
	:
		StimulusPropertyGroup,
		ITaskConfiguration,
		ISpaceRacePipesTask
	{
		/// <summary>
		/// The display attribute bounds this from int.MinValue to int.MaxValue, so zero or negative
		/// race counts are not rejected here.
		/// </summary>
		[DisplayInputField("NumberOfRaces")]
		public int numOfRaces { get;set; }
		[DisplayInputField("UseColocatedBoards")]
		public bool useColocatedBoards { get;set; }
		[DisplayInputField("UseSeparatedBoards")]
		public bool useSeparatedBoards { get;set; }
		[DisplayInputField("EnableTutorialRace")]
		public bool enableTutorialRace { get;set; }
		[DisplayInputField("EnableListenButton")]
		public bool enableSpaceRaceListenButton { get;set; }
		[DisplayInputField("EnableDistractors")]
		public bool enableSpaceRaceDistractors { get;set; }
		[DisplayInputField("EnableDistractionSynchronization")]
		public bool enableDistractionSync { get;set; }
		/// <summary>
		/// The adaptive procedure for the task. The user may choose only among the listed
		/// IBinaryOutcomeAlgorithm types.
		/// </summary>
		[AppendSelection(
			typeof(global::RALNOFEN.Parameters.Algorithms.SimpleStaircase.SimpleStaircaseAlgorithm),
			typeof(global::RALNOFEN.Parameters.Algorithms.StagedStaircase.StagedStaircaseAlgorithm),
			typeof(global::RALNOFEN.Parameters.Algorithms.FixedPresentation.FixedPresentationAlgorithm),
			typeof(global::RALNOFEN.Parameters.Algorithms.Progressive.ProgressiveAlgorithm),
			typeof(global::RALNOFEN.Parameters.Algorithms.ConstantStimulus.ConstantStimulusAlgorithm),
			typeof(global::RALNOFEN.Parameters.Algorithms.AdaptiveScan.AdaptiveScanAlgorithm),
			typeof(global::RALNOFEN.Parameters.Algorithms.Scripted.ScriptedAlgorithm)		)]
		public global::RALNOFEN.Parameters.Algorithms.IBinaryOutcomeAlgorithm Algorithm { get; set; }
		TaskType ITaskConfiguration.GetTaskType() {
			return TaskType.SpaceRacePipes;
		}
		/// <summary>
		/// Returns the same Algorithm instance as ISpaceRacePipesTask.GetAlgorithm, typed as
		/// IAlgorithm for general task handling.
		/// </summary>
		global::RALNOFEN.Parameters.Algorithms.IAlgorithm ITaskConfiguration.GetAlgorithm() {
			return Algorithm;
		}
		public int GetNumberOfRaces() {
			return numOfRaces;
		}

		public bool loadColocatedBoards()
		{
			return useColocatedBoards;
		}

		public bool loadSeparatedBoards()
		{
			return useSeparatedBoards;
		}

		public bool doTutorialRace()
		{
			return enableTutorialRace;
		}

		public bool enableListenButton()
		{
			return enableSpaceRaceListenButton;
		}

		public bool enableDistractors()
		{
			return enableSpaceRaceDistractors;
		}

		public bool enableDistractionSynchronization()
		{
			return enableDistractionSync;
		}

		global::RALNOFEN.Parameters.Algorithms.IBinaryOutcomeAlgorithm ISpaceRacePipesTask.GetAlgorithm() {
			return Algorithm;
		}
	}
	/// <summary>
	/// Presentation level whose value comes from the controlled base property. The attributes set
	/// defaults and bounds for its base, convergence, limit and step settings in dB.
	/// </summary>
	[DoubleFieldDisplay("BaseValue", "Base Presentation Level", 50.0, -100.0, 200.0, "dB")]
	[DoubleFieldDisplay("ConvergenceValue", "Convergence Presentation Level", 0.0, -100.0, 200.0, "dB")]
	[DoubleFieldDisplay("Min", "Minimum Presentation Level", -20.0, -100.0, 200.0, "dB")]
	[DoubleFieldDisplay("Max", "Maximum Presentation Level", 90.0, -100.0, 200.0, "dB")]
	[DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 200.0, "")]
	[DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 200.0, "")]
	[DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2.0, 0.0, 200.0, "dB")]
	public class ControlledStimulusLevel
	:
		ControlledSimpleDoubleProperty,
		IStimulusLevel
	{
		double IStimulusLevel.GetStimulusLevel() {
			return base.GetValue();
		}

		bool IStimulusLevel.IsDichotic() {
			return false;
		}

		(double, double) IStimulusLevel.GetStimulusLevels() {
			// Reads the value once and uses it for both ears, so the pair can never differ between
			// ears.
			var stim = base.GetValue();
			return (stim, stim);
		}
	}

	/// <summary>
	/// Presentation level with different levels in the two ears. It combines a louder level, a
	/// softer level derived from it, and a choice of which ear gets the louder one.
	/// </summary>
	[PropertyChoiceTitle("Dichotic Level", "", ChoiceRenderingModifier.NONE)]
	public class DichoticStimulusLevel
	:
		StimulusPropertyGroup,
		IStimulusLevel
	{
		[AppendSelection(
			typeof(LeftLeadingEar),
			typeof(RightLeadingEar),
			typeof(RandomLeadingEar)		)]
		[PropertyGroupTitle("Louder Ear", "")]
		public ILeadingEar LeadingEar  { get;set; }
		/// <summary>
		/// Source of the louder ear's level. SofterEarLevel takes this value as its input.
		/// </summary>
		[AppendSelection(
			typeof(global::Stimuli.Transforms.FixedLouderEarLevel),
			typeof(global::Stimuli.Transforms.RovingLouderEarLevel),
			typeof(global::Stimuli.Transforms.ControlledLouderEarLevel)		)]
		public global::Stimuli.Transforms.ILouderEarLevel LouderEarLevel  { get;set; }
		/// <summary>
		/// Source of the softer ear's level, computed from the louder level passed in.
		/// </summary>
		[AppendSelection(
			typeof(global::Stimuli.Transforms.RatioSofterEarLevel),
			typeof(global::Stimuli.Transforms.FixedSofterEarLevel),
			typeof(global::Stimuli.Transforms.DisabledSofterEarLevel),
			typeof(global::Stimuli.Transforms.RovingSofterEarLevel),
			typeof(global::Stimuli.Transforms.ControlledSofterEarLevel)		)]
		public global::Stimuli.Transforms.ISofterEarLevel SofterEarLevel  { get;set; }
		/// <summary>
		/// A dichotic setting has no single level. NaN is returned, and callers should use
		/// GetStimulusLevels, as IsDichotic signals.
		/// </summary>
		double IStimulusLevel.GetStimulusLevel() {
			return Double.NaN;
		}

		bool IStimulusLevel.IsDichotic() {
			return true;
		}

		(double, double) IStimulusLevel.GetStimulusLevels() {
			// The louder level is read first because the softer one is derived from it. The
			// leading ear is read next, so a randomizing ear may draw at this point.
			var louder = LouderEarLevel.GetLevel();
			var softer = SofterEarLevel.GetLevel(louder);
			var channel = LeadingEar.Channel();
			// The tuple is ordered (left, right). Example: louder 60 and softer 50 with a LEFT
			// leading ear give (60, 50), and with RIGHT give (50, 60).
			switch(channel) {
				case global::RALNOFEN.Audio.AudioChannel.LEFT: {
					return (louder, softer);
				}
				case global::RALNOFEN.Audio.AudioChannel.RIGHT: {
					return (softer, louder);
				}
				// Any other channel is logged and gets the louder level in both ears.
				default: {
					Debug.LogError($"Unexpected AudioChannel: {channel}");
					return (louder, louder);
				}
			}
		}
	}
	/// <summary>
	/// Constant presentation level taken from the stored Value. The same level is reported for a
	/// single-level request and for both ears.
	/// </summary>
	[DoubleFieldDisplay("Value", "Presentation Level", 50.0, -100.0, 200.0, "dB")]
	public class FixedStimulusLevel
	:
		global::RALNOFEN.Parameters.SimpleValueStore<double>,
		IStimulusLevel
	{
		double IStimulusLevel.GetStimulusLevel() {
			return Value;
		}

		bool IStimulusLevel.IsDichotic() {
			return false;
		}

		(double, double) IStimulusLevel.GetStimulusLevels() {
			var stim = Value;
			return (stim, stim);
		}
	}

	[PropertyChoiceTitle("Left", "", ChoiceRenderingModifier.NONE)]
	public class LeftLeadingEar
	:
		StimulusPropertyGroup,
		ILeadingEar
	{
		global::RALNOFEN.Audio.AudioChannel ILeadingEar.Channel() {
			return global::RALNOFEN.Audio.AudioChannel.LEFT;
		}
	}

	[PropertyChoiceTitle("Right", "", ChoiceRenderingModifier.NONE)]
	public class RightLeadingEar
	:
		StimulusPropertyGroup,
		ILeadingEar
	{
		global::RALNOFEN.Audio.AudioChannel ILeadingEar.Channel() {
			return global::RALNOFEN.Audio.AudioChannel.RIGHT;
		}
	}

	/// <summary>
	/// Random louder ear. With GenerationFrequency NONE it draws on every read. Otherwise it
	/// returns a channel cached by InitiatePhase.
	/// </summary>
	[PropertyChoiceTitle("Random", "", ChoiceRenderingModifier.NONE)]
	[EnumDropdownDisplayAttribute("GenerationFrequency", "Generation Frequency", 2, "GenFreq0123")]
	public class RandomLeadingEar
	:
		RandomizingStimulusPropertyGroup,
		ILeadingEar
	{
		/// <summary>
		/// Holds the enum's default channel until the first InitiatePhase refresh.
		/// </summary>
		private global::RALNOFEN.Audio.AudioChannel _audioChannel = default(global::RALNOFEN.Audio.AudioChannel);
		[DisplayInputField("GenerationFrequency")]
		public GenerationPhase GenerationFrequency { get;set; }
		/// <summary>
		/// Example: with frequency TRIAL, InitiatePhase(TRIAL) draws once, and every Channel() call
		/// in that trial returns the same ear. With NONE, two calls in one trial may disagree.
		/// </summary>
		private global::RALNOFEN.Audio.AudioChannel AudioChannel {
			get {
				switch(GenerationFrequency) {
					case GenerationPhase.NONE: {
						return GetRandomValue();
					}
					case GenerationPhase.TRIAL:
					case GenerationPhase.VALIDATION:
					case GenerationPhase.MISC: {
						return _audioChannel;
					}
					default: {
						Debug.LogError($"Unexpected GenerationPhase: {GenerationFrequency}");
						return _audioChannel;
					}
				}
			}
		}

		/// <summary>
		/// The drawn integer is cast straight to AudioChannel, so the enum's numbering decides
		/// which ear each draw means.
		/// </summary>
		private global::RALNOFEN.Audio.AudioChannel GetRandomValue() {
			return (global::RALNOFEN.Audio.AudioChannel) Randomizer.Next(0,2);
		}

		/// <summary>
		/// MISC always redraws. TRIAL and VALIDATION redraw only when they match the configured
		/// frequency, and NONE caches nothing because reads draw directly.
		/// </summary>
		public override void InitiatePhase(GenerationPhase phase) {
			switch(phase) {
				case GenerationPhase.MISC: {
					_audioChannel = GetRandomValue();
					return;
				}
				case GenerationPhase.TRIAL:
				case GenerationPhase.VALIDATION: {
					if(phase == GenerationFrequency) {
						_audioChannel = GetRandomValue();
					}
					return;
				}
				case GenerationPhase.NONE: {
					return;
				}
				default: {
					Debug.LogError($"Unexpected GenerationPhase: {phase}");
					return;
				}
			}
		}

		global::RALNOFEN.Audio.AudioChannel ILeadingEar.Channel() {
			return AudioChannel;
		}
	}

	/// <summary>
	/// Same selection and caching logic as RandomLeadingEar. It differs only in the dropdown choice
	/// list named in its attribute ("GenFreq123" instead of "GenFreq0123").
	/// </summary>
	[PropertyChoiceTitle("Random", "", ChoiceRenderingModifier.NONE)]
	[EnumDropdownDisplayAttribute("GenerationFrequency", "Generation Frequency", 2, "GenFreq123")]
	public class ReducedRandomLeadingEar
	:
		RandomizingStimulusPropertyGroup,
		ILeadingEar
	{
		private global::RALNOFEN.Audio.AudioChannel _audioChannel = default(global::RALNOFEN.Audio.AudioChannel);
		[DisplayInputField("GenerationFrequency")]
		public GenerationPhase GenerationFrequency { get;set; }
		private global::RALNOFEN.Audio.AudioChannel AudioChannel {
			get {
				switch(GenerationFrequency) {
					case GenerationPhase.NONE: {
						return GetRandomValue();
					}
					case GenerationPhase.TRIAL:
					case GenerationPhase.VALIDATION:
					case GenerationPhase.MISC: {
						return _audioChannel;
					}
					default: {
						Debug.LogError($"Unexpected GenerationPhase: {GenerationFrequency}");
						return _audioChannel;
					}
				}
			}
		}

		private global::RALNOFEN.Audio.AudioChannel GetRandomValue() {
			return (global::RALNOFEN.Audio.AudioChannel) Randomizer.Next(0,2);
		}

		/// <summary>
		/// Follows the same phase rules as RandomLeadingEar.InitiatePhase: MISC always redraws, and
		/// TRIAL or VALIDATION redraw only when they match GenerationFrequency.
		/// </summary>
		public override void InitiatePhase(GenerationPhase phase) {
			switch(phase) {
				case GenerationPhase.MISC: {
					_audioChannel = GetRandomValue();
					return;
				}
				case GenerationPhase.TRIAL:
				case GenerationPhase.VALIDATION: {
					if(phase == GenerationFrequency) {
						_audioChannel = GetRandomValue();
					}
					return;
				}
				case GenerationPhase.NONE: {
					return;
				}
				default: {
					Debug.LogError($"Unexpected GenerationPhase: {phase}");
					return;
				}
			}
		}

		global::RALNOFEN.Audio.AudioChannel ILeadingEar.Channel() {
			return AudioChannel;
		}
	}

	/// <summary>
	/// Single presentation level drawn by the randomizing base property. The bounds, center, radius
	/// and radial factor attributes configure that base.
	/// </summary>
	[EnumDropdownDisplayAttribute("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
	[DoubleFieldDisplayAttribute("LowerBound", "Presentation Level Lower Bound", 47.0, -100.0, 200.0, "dB")]
	[DoubleFieldDisplayAttribute("UpperBound", "Presentation Level Upper Bound", 53.0, -100.0, 200.0, "dB")]
	[DoubleFieldDisplayAttribute("CentralValue", "Presentation Level Central Value", 50.0, -100.0, 200.0, "dB")]
	[DoubleFieldDisplayAttribute("RovingRadius", "Presentation Level Roving Radius", 3.0, 0.0, 200.0, "dB")]
	[DoubleFieldDisplayAttribute("RovingRadialFactor", "Presentation Level Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
	public class RovingStimulusLevel
	:
		RandomizingDoubleProperty,
		IStimulusLevel
	{
		/// <summary>
		/// Returns the base's current DoubleValue. When that value changes is governed by the base
		/// class and GenerationFrequency.
		/// </summary>
		double IStimulusLevel.GetStimulusLevel() {
			return base.DoubleValue;
		}

		bool IStimulusLevel.IsDichotic() {
			return false;
		}

		(double, double) IStimulusLevel.GetStimulusLevels() {
			// Returns NaN for both ears, so no per-ear level comes from this type.
			return (Double.NaN, Double.NaN);
		}
	}
}
namespace Stimuli.Transforms {
	/// <summary>
	/// Applies amplitude modulation. The chosen modulator shape and feature are combined here.
	/// </summary>
	[PropertyChoiceTitle("Amplitude Modulation", "", ChoiceRenderingModifier.NONE)]
	[PropertyChoiceInfo("Applies amplitude modulation to the underlying signal.")]
	public class AmplitudeModulationTransform
	:
		TransformBase
	{
		[AppendSelection(
			typeof(global::Stimuli.Transforms.AmplitudeModulation.NegativeCosineModulator),
			typeof(global::Stimuli.Transforms.AmplitudeModulation.SineModulator),
			typeof(global::Stimuli.Transforms.AmplitudeModulation.SineModulatedEnvelopeModulator)		)]
		public global::Stimuli.Transforms.AmplitudeModulation.IAmplitudeModulator AmplitudeModulator { get; set; }
		[AppendSelection(
			typeof(global::Stimuli.Transforms.AmplitudeModulation.StandardModulator),
			typeof(global::Stimuli.Transforms.AmplitudeModulation.InterauralInversionModulator)		)]
		public global::Stimuli.Transforms.AmplitudeModulation.IModulatorFeature ModulatorFeature { get; set; }
		/// <summary>
		/// The feature receives the input and the modulator and decides how to apply it, for
		/// example the same way to both ears or inverted between them.
		/// </summary>
		protected override global::RALNOFEN.Audio.IBGCStream ApplyTransform(global::RALNOFEN.Audio.IBGCStream inputStream) {
			return ModulatorFeature.ApplyModulator(inputStream, AmplitudeModulator);
		}
	}
	/// <summary>
	/// Applies a delay to the stimulus through the selected sample-shift or time-shift strategy.
	/// </summary>
	[PropertyChoiceTitle("Delay", "", ChoiceRenderingModifier.NONE)]
	[PropertyChoiceInfo("Applies a delay underlying stimulus.")]
	public class DelayTransform
	:
		TransformBase
	{
		[AppendSelection(
			typeof(global::Stimuli.Transforms.Delay.SampleShiftDelayStrategy),
			typeof(global::Stimuli.Transforms.Delay.TimeShiftDelayStrategy)		)]
		public global::Stimuli.Transforms.Delay.IDelayStrategy IDelayStrategy { get; set; }
		/// <summary>
		/// The whole transform is delegated to the strategy, so any validation of the input stream
		/// happens there.
		/// </summary>
		protected override global::RALNOFEN.Audio.IBGCStream ApplyTransform(global::RALNOFEN.Audio.IBGCStream inputStream) {
			return IDelayStrategy.ApplyDelay(inputStream);
		}
	}
	/// <summary>
	/// Second-order spectral filter. FilterType chooses the response, CriticalFrequency supplies
	/// the center or corner frequency, and QualityFactor sets the width or rolloff.
	/// </summary>
	[PropertyChoiceTitle("BiQuad Filter", "Q Filter", ChoiceRenderingModifier.NONE)]
	[PropertyChoiceInfo("Apply a spectral filter to the underlying stimulus, characterized by the Quality Factor.  For Bandpass filters, Q is the Critical Frequency divided by the -3db bandwidth.  A Lowpass filter with a Q of 2^(-0.5), or ~0.7071, is a 2nd order Butterworth Filter.  Lower Q filters have a slower rolloff.")]
	[EnumDropdownDisplayAttribute("FilterType", "Filter Type", 0, "SimpleFilterTypeChoices")]
	[DoubleFieldDisplayAttribute("QualityFactor", "Quality Factor", 0.70710678118, 0.0, 100000.0, "Hz")]
	[EnumDropdownDisplayAttribute("RMSBehavior", "RMS Behavior", 0, "GetRMSBehaviorChoices")]
	public class BiQuadFilterTransform
	:
		TransformBase
	{
		[DisplayInputField("FilterType")]
		public SimpleFilterType FilterType { get;set; }
		[AppendSelection(
			typeof(global::Stimuli.Transforms.Filters.FixedCriticalFrequency),
			typeof(global::Stimuli.Transforms.Filters.RovingCriticalFrequency),
			typeof(global::Stimuli.Transforms.Filters.ControlledCriticalFrequency)		)]
		public global::Stimuli.Transforms.Filters.ICriticalFrequency CriticalFrequency { get; set; }
		[DisplayInputField("QualityFactor")]
		public double QualityFactor { get;set; }
		[DisplayInputFieldKey("QualityFactor")]
		public string QualityFactorKey { get; set; }
		[DisplayInputField("RMSBehavior")]
		public global::RALNOFEN.Audio.TransformRMSBehavior RMSBehavior { get;set; }
		protected override global::RALNOFEN.Audio.IBGCStream ApplyTransform(global::RALNOFEN.Audio.IBGCStream inputStream) {
			// Rejects any stream that is not mono before filtering. The thrown exception carries
			// this group's path so the faulty setting can be located.
			if(inputStream.Channels != 1) {
				throw new global::RALNOFEN.Parameters.Exceptions.ParameterizedCompositionException($"QFilters can only be applied to Mono streams.  Input stream has {inputStream.Channels} channels", this.GetGroupPath(false));
			}
			// The critical frequency is fetched at the moment of each application and passed with
			// Q and the RMS behavior to the matching filter routine.
			switch(FilterType) {
				case SimpleFilterType.Bandpass: {
					return global::RALNOFEN.Audio.Filters.SpecializedFilterExtensions.BiQuadBandpassFilter(inputStream, CriticalFrequency.GetCriticalFrequency(), QualityFactor, RMSBehavior);
				}
				case SimpleFilterType.Highpass: {
					return global::RALNOFEN.Audio.Filters.SpecializedFilterExtensions.BiQuadHighpassFilter(inputStream, CriticalFrequency.GetCriticalFrequency(), QualityFactor, RMSBehavior);
				}
				case SimpleFilterType.Lowpass: {
					return global::RALNOFEN.Audio.Filters.SpecializedFilterExtensions.BiQuadLowpassFilter(inputStream, CriticalFrequency.GetCriticalFrequency(), QualityFactor, RMSBehavior);
				}
				case SimpleFilterType.Notch: {
					return global::RALNOFEN.Audio.Filters.SpecializedFilterExtensions.BiQuadNotchFilter(inputStream, CriticalFrequency.GetCriticalFrequency(), QualityFactor, RMSBehavior);
				}
				// Any FilterType outside the four listed responses throws instead of passing the
				// stream through unfiltered.
				default: {
					throw new Exception($"Unsupported FilterType: {FilterType}");
				}
			}
		}

		/// <summary>
		/// Supplies the dropdown entries for FilterType. Its order must match the
		/// "SimpleFilterTypeChoices" name in the attribute.
		/// </summary>
		public static List<ValueNamePair> SimpleFilterTypeChoices() {
			return (List<ValueNamePair>) new List<ValueNamePair>() {
				new ValueNamePair((int) SimpleFilterType.Bandpass, SimpleFilterType.Bandpass.ToDisplayName())
				, new ValueNamePair((int) SimpleFilterType.Highpass, SimpleFilterType.Highpass.ToDisplayName())
				, new ValueNamePair((int) SimpleFilterType.Lowpass, SimpleFilterType.Lowpass.ToDisplayName())
				, new ValueNamePair((int) SimpleFilterType.Notch, SimpleFilterType.Notch.ToDisplayName())
			};
		}
	}
	/// <summary>
	/// Bandpass FIR filter. The default cut-offs are about 1681.8 and 2378.4 Hz, a width ratio of
	/// about 1.414 around a geometric center near 2000 Hz.
	/// </summary>
	[PropertyChoiceTitle("Butterworth FIR Bandpass", "", ChoiceRenderingModifier.NONE)]
	[PropertyChoiceInfo("Applies an FIR butterworth bandpass filter to the signal.")]
	[IntFieldDisplayAttribute("FilterOrder", "Filter Order", 510, 2, 1000000, "")]
	[DoubleFieldDisplayAttribute("LowerCutOff", "Lower Cut-Off", 1681.793, 0.01, 100000.0, "Hz")]
	[DoubleFieldDisplayAttribute("UpperCutOff", "Upper Cut-Off", 2378.414, 0.01, 100000.0, "Hz")]
	public class ButterworthFIRFilter
	:
		TransformBase
	{
		[DisplayInputField("FilterOrder")]
		public int FilterOrder { get;set; }
		[DisplayInputField("LowerCutOff")]
		public double LowerCutOff { get;set; }
		[DisplayInputField("UpperCutOff")]
		public double UpperCutOff { get;set; }
		[DisplayInputFieldKey("FilterOrder")]
		public string FilterOrderKey { get; set; }
		[DisplayInputFieldKey("LowerCutOff")]
		public string LowerCutOffKey { get; set; }
		[DisplayInputFieldKey("UpperCutOff")]
		public string UpperCutOffKey { get; set; }
		protected override global::RALNOFEN.Audio.IBGCStream ApplyTransform(global::RALNOFEN.Audio.IBGCStream inputStream) {
			// Coefficients are rebuilt on every application from the input's own sampling rate, so
			// the same settings fit streams of any rate. The output keeps the input's RMS.
			return global::RALNOFEN.Audio.RALNOFENStreamExtensions.Convolve(inputStream, global::RALNOFEN.Mathematics.FIRFilters.FIRButterworth.BandpassCoefficients(FilterOrder, LowerCutOff, UpperCutOff, inputStream.SamplingRate), global::RALNOFEN.Audio.TransformRMSBehavior.RETAIN_INPUT_RMS);
		}
	}
	/// <summary>
	/// Adds an interaural time difference. The strategy applies the shift, and LeadingEar chooses
	/// which ear leads.
	/// </summary>
	[PropertyChoiceTitle("ITD Injector", "", ChoiceRenderingModifier.NONE)]
	[PropertyChoiceInfo("Applies an Interaural Time Difference to the underlying stimulus.")]
	public class ITDInjectorTransform
	:
		TransformBase
	{
		[AppendSelection(
			typeof(global::Stimuli.Transforms.ITDInjector.SampleShiftITDStrategy),
			typeof(global::Stimuli.Transforms.ITDInjector.TimeDelayITDStrategy),
			typeof(global::Stimuli.Transforms.ITDInjector.PhaseReencoderITDStrategy)		)]
		public global::Stimuli.Transforms.ITDInjector.IITDStrategy ITDStrategy  { get;set; }
		[AppendSelection(
			typeof(LeftLeadingEar),
			typeof(RightLeadingEar),
			typeof(RandomLeadingEar)		)]
		public ILeadingEar LeadingEar  { get;set; }
		protected override global::RALNOFEN.Audio.IBGCStream ApplyTransform(global::RALNOFEN.Audio.IBGCStream inputStream) {
			// The leading ear is read here, once per application. With RandomLeadingEar set to
			// NONE, each application may therefore draw a different ear.
			return ITDStrategy.ApplyITD(inputStream, LeadingEar.Channel());
		}
	}
	/// <summary>
	/// Constant louder-ear level taken from the stored Value, in dB.
	/// </summary>
	[DoubleFieldDisplay("Value", "Tone Level", 50.0, -100.0, 200.0, "dB")]
	public class FixedLouderEarLevel
	:
		global::RALNOFEN.Parameters.SimpleValueStore<double>,
		ILouderEarLevel
	{
		double ILouderEarLevel.GetLevel() {
			return Value;
		}
	}
	/// <summary>
	/// Louder-ear level drawn by the randomizing base property. Its attributes set default bounds
	/// of 47 to 53 dB around a 50 dB center.
	/// </summary>
	[EnumDropdownDisplayAttribute("GenerationFrequency", "Generation Frequency", 2, "GenFreq023")]
	[DoubleFieldDisplayAttribute("LowerBound", "Tone Level Lower Bound", 47.0, -100.0, 200.0, "dB")]
	[DoubleFieldDisplayAttribute("UpperBound", "Tone Level Upper Bound", 53.0, -100.0, 200.0, "dB")]
	[DoubleFieldDisplayAttribute("CentralValue", "Tone Level Central Value", 50.0, -100.0, 200.0, "dB")]
	[DoubleFieldDisplayAttribute("RovingRadius", "Tone Level Roving Radius", 3.0, 0.0, 200.0, "dB")]
	[DoubleFieldDisplayAttribute("RovingRadialFactor", "Tone Level Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
	public class RovingLouderEarLevel
	:
		RandomizingDoubleProperty,
		ILouderEarLevel
	{
		/// <summary>
		/// Returns the base's current DoubleValue, which DichoticStimulusLevel then passes to the
		/// softer-ear calculation.
		/// </summary>
		double ILouderEarLevel.GetLevel() {
			return base.DoubleValue;
		}
	}
}
