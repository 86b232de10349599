/*
 * Turns a finite mono stream into a band-shuffled version of itself. ApplyTransform first rejects
 * input that is not mono or has no finite length. It then builds a lazy sequence of BandCount+1
 * band edge frequencies running from LowerBound toward UpperBound, spaced either linearly or
 * geometrically. Those edges, the RMS behavior and a randomizer are handed to the CarlileShuffle
 * extension. The randomizer comes from a getter that IRandomizer.AssignRandomizer stores and that
 * Randomizer invokes on each read, so AssignRandomizer has to run before ApplyTransform.
 */
using System.Collections.Generic;
using System;
using System.Diagnostics;

using UnityEngine;

using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Perception;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Exceptions;
using RALNOFEN.Mathematics;

namespace Stimuli.Transforms
{
	[PropertyChoiceTitle("Carlile Transform")]
	[PropertyChoiceInfo("Slices the underlying stimulus into discrete spectral bands which are cyclically (temporally) rotated randomly before resynthesis.  Based on Carlile and Corkhill (2015).")]
	[EnumDropdownDisplay("FrequencyDistribution", "Frequency Distribution", (int)FrequencyDistribution.Exponential, "FrequencyDistributionChoices")]
	[DoubleFieldDisplay("LowerBound", "Frequency Lower Bound", 20, 0, 100000, "Hz")]
	[DoubleFieldDisplay("UpperBound", "Frequency Upper Bound", 16000, 0, 100000, "Hz")]
	[IntFieldDisplay("BandCount", "Frequency Band Count", 22, 0, 1000, "bands")]
	[EnumDropdownDisplay("RMSBehavior","RMS Behavior", (int)TransformRMSBehavior.Passthrough, "GetRMSBehaviorChoices")]
	public class CarlileTransform : TransformBase,  IRandomizer
	{
		/// <summary>
		/// Stays null until IRandomizer.AssignRandomizer stores a getter. Reading Randomizer before
		/// then throws a NullReferenceException.
		/// </summary>
		private Func<System.Random> randomizerGetter;
		[DisplayInputField("FrequencyDistribution")]
		public FrequencyDistribution FrequencyDistribution{ get; set;}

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

		[DisplayInputField("RMSBehavior")]
		public TransformRMSBehavior RMSBehavior { get; set; }

		protected override IBGCStream ApplyTransform(IBGCStream inputStream)
		{
			if (inputStream.Channels != 1)
				throw new ParameterizedCompositionException(
					$"CarlileTransforms can only be applied to Mono streams. Input stream has {inputStream.Channels} channels",
					this.GetGroupPath());
			// A ChannelSamples value of int.MaxValue marks a stream with no end, and the shuffle
			// needs a known length.
			if (inputStream.ChannelSamples == int.MaxValue)
				throw new ParameterizedCompositionException(
					$"CarlileTransforms can only be applied to finite duration streams. Apply a Truncator first.",
					this.GetGroupPath());

			IEnumerable<double> freqRange;
			switch (FrequencyDistribution)
			{
			case FrequencyDistribution.Exponential:
				freqRange = this.ExponentialDistribution();
				break;
			case FrequencyDistribution.Linear:
				freqRange = this.LinearDistribution();
				break;
			// Any unlisted enum value is logged and then treated as exponential spacing, so the
			// call still produces edges.
			default:
				//Should not be reached.
				UnityEngine.Debug.LogError($"Unexpected FrequencyDistribution: {FrequencyDistribution}");
				freqRange = this.ExponentialDistribution();
				break;
			}



			// The edge sequence is an iterator and is only computed when CarlileShuffle enumerates
			// it.
			return inputStream.CarlileShuffle(freqRange, RMSBehavior, Randomizer);
		}

		private IEnumerable<double> LinearDistribution()
		{
			// The step divides the range into BandCount equal parts. For example, LowerBound 0,
			// UpperBound 100 and BandCount 4 give a step of 25 and the edges 0, 25, 50, 75, 100.
			// With BandCount 0 the step is infinite, but the loop yields only LowerBound.
			double freqDiff = (UpperBound - LowerBound) / (BandCount);
			double freq = LowerBound;
			for (int carrierTone = 0; carrierTone < BandCount + 1; ++carrierTone)
			{
				yield return freq;
				freq += freqDiff;
			}
		}

		private IEnumerable<double> ExponentialDistribution()
		{
			// The ratio is the BandCount-th root of UpperBound/LowerBound, so the last of the
			// BandCount+1 edges lands on UpperBound within rounding. For example, 100 to 1600 Hz
			// with 4 bands gives a ratio of 2 and the edges 100, 200, 400, 800, 1600.
			double freqRatio = Math.Pow(UpperBound / LowerBound, 1 / (double)BandCount);
			// A LowerBound of 0 makes the quotient infinite, and a BandCount of 0 makes the
			// exponent infinite. In those cases the ratio falls back to 1, and every edge repeats
			// LowerBound.
			if (double.IsNaN(freqRatio) || double.IsInfinity(freqRatio))
			{
				freqRatio = 1;
			}
			double freq = LowerBound;
			for (int carrierTone = 0; carrierTone < BandCount + 1; ++carrierTone)
			{
				yield return freq;
				freq *= freqRatio;
			}
		}

		/// <summary>
		/// The stored getter is invoked on every read, so each read gets whatever Random instance
		/// the getter returns at that moment.
		/// </summary>
		protected System.Random Randomizer
		{
			get
			{
				return randomizerGetter.Invoke();
			}
		}

		void IRandomizer.AssignRandomizer(Func<System.Random> randomizerGetter)
		{
			this.randomizerGetter = randomizerGetter;
		}
	}
}
