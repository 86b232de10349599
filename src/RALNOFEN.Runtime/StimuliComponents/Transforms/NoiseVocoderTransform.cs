/*
 * Noise-vocodes a mono stream by passing the band range, band count, FFT size, overlap ratio, RMS
 * behavior and a randomizer to the NoiseVocode extension. Input with any channel count other than
 * one throws a ParameterizedCompositionException that carries this group's path. The randomizer
 * getter is stored by IRandomizer.AssignRandomizer and invoked when ApplyTransform reads
 * Randomizer, so assignment must come first.
 */
using System.Linq;
using System;

using UnityEngine;

using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Perception;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Exceptions;
using RALNOFEN.Mathematics;

namespace Stimuli.Transforms
{
	[PropertyChoiceTitle("Noise Vocoder")]
	[PropertyChoiceInfo("Slices the underlying stimulus into discrete spectral bands from which envelopes are extracted and applied to noise. FFT Size and Overlap Ratio will be rounded up to the next power of 2.")]
	[IntFieldDisplay("BandCount", "Frequency Band Count", 22, 0, 1000, "bands")]
	[DoubleFieldDisplay("LowerBound", "Frequency Lower Bound", 20, 0, 100000, "Hz")]
	[DoubleFieldDisplay("UpperBound", "Frequency Upper Bound", 16000, 0, 100000, "Hz")]
	[IntFieldDisplay("FFTSize", "FFT Size", 4096, 2, 1000000, "samples")]
	[IntFieldDisplay("OverlapRatio", "Overlap Ratio", 4, 1, 1024, "overlaps per window")]
	[EnumDropdownDisplay("RMSBehavior","RMS Behavior", (int)TransformRMSBehavior.Passthrough, "GetRMSBehaviorChoices")]
	public class NoiseVocoderTransform : TransformBase,  IRandomizer
	{
		/// <summary>
		/// Stays null until IRandomizer.AssignRandomizer stores a getter. Reading Randomizer before
		/// then throws a NullReferenceException.
		/// </summary>
		private Func<System.Random> randomizerGetter;

		#region Band Frequency Settings
		[DisplayInputField("LowerBound")]
		public double LowerBound { get; set; }
		[DisplayInputFieldKey("LowerBound")]
		public string LowerBoundKey { get; set; }

		[DisplayInputField("UpperBound")]
		public double UpperBound { get; set; }
		[DisplayInputFieldKey("UpperBound")]
		public string UpperBoundKey { get; set; }

		[DisplayInputField("BandCount")]
		public int BandCount { get; set; }
		[DisplayInputFieldKey("BandCount")]
		public string BandCountKey { get; set; }
		#endregion

		#region Analyzer Settings
		[DisplayInputField("FFTSize")]
		public int FFTSize { get; set; }
		[DisplayInputFieldKey("FFTSize")]
		public string FFTSizeKey { get; set; }
		[DisplayInputField("OverlapRatio")]
		public int OverlapRatio { get; set; }
		[DisplayInputFieldKey("OverlapRatio")]
		public string OverlapRatioKey { get; set; }
		#endregion
		[DisplayInputField("RMSBehavior")]
		public TransformRMSBehavior RMSBehavior { get; set; }

		protected override IBGCStream ApplyTransform(IBGCStream inputStream)
		{
			if (inputStream.Channels != 1)
				throw new ParameterizedCompositionException(
					$"NoiseVocoders can only be applied to Mono streams. Input stream has {inputStream.Channels} channels",
					this.GetGroupPath());

			// FFTSize and OverlapRatio go through CeilingToPowerOfTwo before use, so for example
			// 3000 becomes 4096 and 3 becomes 4. The defaults 4096 and 4 pass through unchanged.
			// LowerBound, UpperBound and BandCount are passed as entered.
			return inputStream.NoiseVocode(LowerBound, UpperBound, BandCount, FFTSize.CeilingToPowerOfTwo(), OverlapRatio.CeilingToPowerOfTwo(), RMSBehavior, Randomizer);
		}

		protected System.Random Randomizer
		{
			get
			{
				// Invokes the stored getter on every read, so the Random instance used is whatever
				// the getter returns at that moment.
				return randomizerGetter.Invoke();
			}
		}

		void IRandomizer.AssignRandomizer(Func<System.Random> randomizerGetter)
		{
			this.randomizerGetter = randomizerGetter;
		}

	}
}
