using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using RALNOFEN.Audio;
using static RALNOFEN.Audio.Calibration;
using RALNOFEN.Audio.Envelopes;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Synthesis;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;

namespace Stimuli.CustomCalibration
{
	/// <summary>
	/// Builds a steady calibration signal on one channel whose RMS is set directly from
	/// StimulusRMS, with no level normalization.
	/// </summary>
	public class CalibrationRenderer : SoundBase
	{
		private CalibrationStimulus Stimulus {get {return stimBase as CalibrationStimulus;}}
		public CalibrationRenderer(CalibrationStimulus stimulus) : base(stimulus)
		{
			// Initialize the randomizer about this stimulus and sound
			stimulus.InitializeRandomizers(() => Randomizer);
		}
		
		/// <summary>
		/// Build the sound buffer for the calibration stimulus
		/// </summary>
		/// <param name="target">Whether to build the target sound (if we have to choose)</param>
		/// <param name="index">The interval for which to build the buffer</param>
		/// <returns>A constructed buffer</returns>
		protected override IBGCStream BuildBuffer(bool target, int index)
		{
			IBGCStream sound;
			
			switch (Stimulus.CalibrationSound)
			{
				case Tone.WhiteNoise:
					sound = new ContinuousWhiteNoiseStream(Stimulus.StimulusRMS);
					// A 0.01 Hamming ramp followed by a constant gain of 1.0 shapes only the
					// onset, to avoid a click at the start. Passthrough keeps the RMS set by the
					// source.
					sound = sound.SelectiveUpChannel(Stimulus.PresentationChannel).ApplyEnvelope(new EnvelopeConcatenator(CosineEnvelope.HammingWindow(0.01, true), new ConstantEnvelope(1.0)), TransformRMSBehavior.Passthrough);
					break;
				case Tone.Fourk:
				case Tone.OneK:
				case Tone.Onek:
				case Tone.Onepointfivek:
				case Tone.Twok:
					// A sine's RMS is its peak divided by sqrt(2), so the peak is scaled up to hit
					// StimulusRMS. For example, an RMS of 0.1 needs a peak of about 0.1414.
					sound = new SineWave(Math.Sqrt(2) * Stimulus.StimulusRMS, Calibration.GetFrequency(Stimulus.CalibrationSound));
					sound = sound.SelectiveUpChannel(Stimulus.PresentationChannel).ApplyEnvelope(new EnvelopeConcatenator(CosineEnvelope.HammingWindow(0.01, true), new ConstantEnvelope(1.0)), TransformRMSBehavior.Passthrough);
					break;
				// Tone values not listed here are logged, and the caller gets null instead of a
				// stream.
				default:
					Debug.LogError(String.Format("Unexpected Calibration.Tone: {0}", Stimulus.CalibrationSound));
					return null;
			}
			
			return sound;
		}
	}

	[PropertyChoiceTitle("Calibration Stimulus", "Calibration", ChoiceRenderingModifier.Plain)]
	public class CalibrationStimulus : StimulusBase
	{
		public double StimulusRMS {get;set;}
		public AudioChannel PresentationChannel {get;set;}
		public Tone CalibrationSound {get;set;}
		
		public override SoundBase ConstructSound()
		{
			return new CalibrationRenderer(this);
		}
		public override bool HasLevelRegulation(){return true;}
	}

	[PropertyChoiceTitle("Pod Calibration Band", "PodCalibrationBand", ChoiceRenderingModifier.Plain)]
	public class PodCalibrationBand : StimulusBase
	{
		public double Duration { get; set; } = 30.0;
		public AudioChannel PresentationChannel {get;set;}
		public double TargetRMS {get;set;}
		public double LowerFrequency {get;set;}
		public double UpperFrequency {get;set;}
		
		public override SoundBase ConstructSound()
		{
			return new PodCalibrationBandRenderer(this);
		}
		public override bool HasLevelRegulation(){return true;}
	}

	/// <summary>
	/// Builds a band of equally spaced carriers with random amplitudes and phases, rescaled so the
	/// result has TargetRMS.
	/// </summary>
	public class PodCalibrationBandRenderer : SoundBase
	{
		private PodCalibrationBand Stimulus {get {return stimBase as PodCalibrationBand;}}
		public PodCalibrationBandRenderer(PodCalibrationBand stimulus) : base(stimulus)
		{
			// Initialize the randomizer about this stimulus and sound
			stimulus.InitializeRandomizers(() => Randomizer);
		}
		
		/// <summary>
		/// Build the sound buffer for the calibration band
		/// </summary>
		/// <param name="target">Whether to build the target sound (if we have to choose)</param>
		/// <param name="index">The interval for which to build the buffer</param>
		/// <returns>A constructed buffer</returns>
		protected override IBGCStream BuildBuffer(bool target, int index)
		{
			// Duration sets both the carrier spacing and the length of the composed stream, so the
			// carriers fit the segment exactly.
			SingleFrequencyDomainToneComposer toneStream = new SingleFrequencyDomainToneComposer(GetCarriers(Stimulus.Duration), Stimulus.Duration);
			var carrierAmp = toneStream.GetChannelRMS().First();
			
			// Only the first channel's measured RMS sets the gain. For example, a measured 0.5 and
			// a TargetRMS of 0.1 give a factor of 0.2.
			double factor = Stimulus.TargetRMS / carrierAmp;
			
			return toneStream.SelectiveUpChannel(Stimulus.PresentationChannel).Scale(factor).ApplyEnvelope(new EnvelopeConcatenator(CosineEnvelope.HammingWindow(0.01, true), new ConstantEnvelope(1.0)), TransformRMSBehavior.Passthrough);
		}
		
		/// <summary>
		/// Carriers are yielded lazily, so Randomizer is drawn from while the composer enumerates
		/// them, two draws per carrier.
		/// </summary>
		private IEnumerable<ComplexCarrierTone> GetCarriers(double duration)
		{
			// Calculate the segment length so it's a power of 2 larger than the current segment length
			int periodicity = 44100;
			// The sample count is rounded up to a power of two. For example, 30 s at 44100 gives
			// 1,323,000 samples, which rounds up to 2,097,152.
			int segmentLength = GeneralMath.CeilingToPowerOfTwo((int)Math.Ceiling(duration * periodicity));
			// Carrier spacing equals one frequency bin of the segment. For the 30 s case, 44100 /
			// 2,097,152 ≈ 0.021 Hz.
			double baseFrequency = periodicity/(double)segmentLength;

			// The start is rounded down to a whole multiple of the spacing, so every carrier sits
			// on a bin. The lowest one can fall slightly below LowerFrequency. UpperFrequency is
			// inclusive.
			double freq = baseFrequency * Math.Floor(Stimulus.LowerFrequency / baseFrequency);
			while ( freq <= Stimulus.UpperFrequency)
			{
				// A Rayleigh-drawn magnitude with a uniform phase in [0, 2π) gives each carrier a
				// complex Gaussian coefficient, so the band sounds like noise.
				yield return new ComplexCarrierTone(freq,Complex64.FromPolarCoordinates(CustomRandom.RayleighDistribution(Randomizer.NextDouble()), 2.0 * Math.PI * Randomizer.NextDouble()));
				freq += baseFrequency;
			}
		}
	}


	[PropertyChoiceTitle("Pod Calibration Tone", "PodCalibrationTone", ChoiceRenderingModifier.Plain)]
	public class PodCalibrationTone : StimulusBase
	{
		public AudioChannel PresentationChannel {get;set;}
		public double TargetRMS {get;set;}
		public double Frequency {get;set;}
		
		public override SoundBase ConstructSound()
		{
			return new PodCalibrationToneRenderer(this);
		}
		public override bool HasLevelRegulation(){return true;}
	}

	public class PodCalibrationToneRenderer : SoundBase
	{
		private PodCalibrationTone Stimulus {get {return stimBase as PodCalibrationTone;}}
		public PodCalibrationToneRenderer(PodCalibrationTone stimulus) : base(stimulus)
		{
			// Initialize the randomizer about this stimulus and sound
			stimulus.InitializeRandomizers(() => Randomizer);
		}
		
		/// <summary>
		/// Build the sound buffer for the calibration tone
		/// </summary>
		/// <param name="target">Whether to build the target sound (if we have to choose)</param>
		/// <param name="index">The interval for which to build the buffer</param>
		/// <returns>A constructed buffer</returns>
		protected override IBGCStream BuildBuffer(bool target, int index)
		{
			// The sqrt(2) factor turns TargetRMS into the sine's peak amplitude.
			IBGCStream sound = new SineWave(Math.Sqrt(2) * Stimulus.TargetRMS, Stimulus.Frequency);
			sound = sound.SelectiveUpChannel(Stimulus.PresentationChannel).ApplyEnvelope(new EnvelopeConcatenator(CosineEnvelope.HammingWindow(0.01, true), new ConstantEnvelope(1.0)), TransformRMSBehavior.Passthrough);
			return sound;
		}
	}

	/// <summary>
	/// Unlike CalibrationRenderer, the sources here are unscaled. NormalizerFilter sets the level
	/// from StimulusLevel and CalibrationSource.
	/// </summary>
	public class VerificationRenderer : SoundBase
	{
		private VerificationStimulus Stimulus {get {return stimBase as VerificationStimulus;}}
		public VerificationRenderer(VerificationStimulus stimulus) : base(stimulus)
		{
			// Initialize the randomizer about this stimulus and sound
			stimulus.InitializeRandomizers(() => Randomizer);
		}
		
		/// <summary>
		/// Build the sound buffer for the verification stimulus
		/// </summary>
		/// <param name="target">Whether to build the target sound (if we have to choose)</param>
		/// <param name="index">The interval for which to build the buffer</param>
		/// <returns>A constructed buffer</returns>
		protected override IBGCStream BuildBuffer(bool target, int index)
		{
			IBGCStream sound;
			
			switch (Stimulus.CalibrationSound)
			{
				case Tone.WhiteNoise:
					sound = new ContinuousWhiteNoiseStream();
					break;
				case Tone.Fourk:
				case Tone.OneK:
				case Tone.Onek:
				case Tone.Onepointfivek:
				case Tone.Twok:
					sound = new SineWave(new ComplexCarrierTone(Calibration.GetFrequency(Stimulus.CalibrationSound)));
					break;
				default:
					Debug.LogError(String.Format("Unexpected Calibration.Tone: {0}", Stimulus.CalibrationSound));
					return null;
			}
			
			// The channel is selected before normalization, so the normalizer acts on the routed
			// stream.
			sound = new NormalizerFilter(sound.SelectiveUpChannel(Stimulus.PresentationChannel), Stimulus.StimulusLevel, Stimulus.CalibrationSource, false).ApplyEnvelope(new EnvelopeConcatenator(CosineEnvelope.HammingWindow(0.01, true), new ConstantEnvelope(1.0)), TransformRMSBehavior.Passthrough);
			
			return sound;
		}
	}
	
	[PropertyChoiceTitle("Verification Stimulus", "Verification", ChoiceRenderingModifier.Plain)]
	public class VerificationStimulus : StimulusBase
	{
		public double StimulusLevel {get;set;}
		public AudioChannel PresentationChannel {get;set;}
		public Tone CalibrationSound {get;set;}
		public Source CalibrationSource {get;set;}
		
		public override SoundBase ConstructSound()
		{
			return new VerificationRenderer(this);
		}
		public override bool HasLevelRegulation(){return true;}
	}

}
