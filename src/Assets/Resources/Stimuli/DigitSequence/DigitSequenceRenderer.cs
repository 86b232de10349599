using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Synthesis;
using RALNOFEN.DataStructures.Generic;
using RALNOFEN.Extensions;
using UnityEngine;

namespace Stimuli.DigitSequence
{
	/// <summary>
	/// This renderer re-orders the individual digit clips using the provided parameters and options from the StimulusBase.
	/// </summary>
	public class DigitSequenceRenderer : SoundBase
	{
		/// <inheritdoc />
		public DigitSequenceRenderer(DigitSequenceStimulus stimulus) : base(stimulus)
		{
			// Only these eight digits are ever drawn, so 0 and 7 never appear in a sequence.
			randomBag = new DepletableBag<int>(Randomizer)
			{
				1, 2, 3, 4, 5, 6, 8, 9
			};
			randomBag.AutoRefill = true;
		}

		private DigitSequenceStimulus Stimulus
		{
			get { return stimBase as DigitSequenceStimulus; }
		}

		private readonly List<int> sequence = new List<int>();
		private readonly DepletableBag<int> randomBag;
		/// <summary>
		/// Stays -1 until the first BuildBuffer call.
		/// </summary>
		private int sequenceLength = -1;

		/// <summary>
		/// Returns the currently specified sequence that the sound has generated.
		/// </summary>
		/// <returns>The numeric sequence that was used in generating the sound.</returns>
		public IEnumerable<int> GetSequence() => sequence;

		/// <summary>
		/// Gets the sequence length earlier computed. Returns -1 if the sequence has not been computed.
		/// </summary>
		/// <returns>The number of digits in the current sequence.</returns>
		public int GetSequenceLength() => sequenceLength;

		/// <summary>
		/// Determines if a proposed sequence is the same as the one that was used to generate the stimulus, and therefore correct.
		/// </summary>
		/// <param name="sequence">The proposed target answer.</param>
		/// <returns>A boolean value indicating whether or not the proposed target sequence is correct.</returns>
		public bool VerifyTarget(IEnumerable<int> sequence) => this.sequence.SequenceEqual(sequence);

		/// <summary>
		/// Rebuilds the digit list on every call, so GetSequence and VerifyTarget always describe
		/// the most recently built sound.
		/// </summary>
		protected override IBGCStream BuildBuffer(bool target, int index)
		{
			// Clear the sequence and re-compute.
			sequence.Clear();
			randomBag.Reset();

			// Grab the sequence length.
			sequenceLength = Stimulus.DigitCount.GetDigitCount();

			// Construct a sequence.
			if (!Stimulus.MinimizeDuplication)
			{
				// Resetting after each draw makes every digit an independent pick from all eight,
				// so repeats are allowed, even adjacent ones.
				for (int i = 0; i < sequenceLength; ++i)
				{
					sequence.Add(randomBag.PopNext());
					randomBag.Reset();
				}
			}
			else
			{
				// Draws deplete the bag without resets, so digits repeat as little as the bag
				// allows.
				for (int i = 0; i < sequenceLength; ++i)
					sequence.Add(randomBag.PopNext());
				if (sequenceLength > randomBag.Count)
					sequence.Shuffle(Randomizer);
			}
			
			// Concatenate the spoken stimuli and return.
			var concat = new StreamConcatenator();
			
			int interDigitSamplingLength;

			for (var index1 = 0; index1 < sequence.Count; ++index1)
			{
				concat.AddStream(DigitSequenceLibrary.GetDigitClip(sequence[index1]));

				// Silence goes only between digits, never after the last one.
				if (index1 != sequence.Count - 1)
				{
					// The interval is queried for each gap, so a roving interval may differ
					// between gaps. For example, 44100 Hz × 0.5 s gives 22050 samples. A result of
					// 0 adds no silence.
					interDigitSamplingLength = (int) Math.Round(Stimulus.SamplingRate * Stimulus.InterDigitInterval.GetDuration());
					
					if(interDigitSamplingLength > 0)
						concat.AddStream(new SilenceStream(1, interDigitSamplingLength));
				}
			}

			return concat;
		}
	}
}
