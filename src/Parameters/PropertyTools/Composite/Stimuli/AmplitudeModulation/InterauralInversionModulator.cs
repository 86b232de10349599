using System;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Envelopes;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Exceptions;
using Utils = RALNOFEN.Utility;

namespace Stimuli.Transforms.AmplitudeModulation
{
	/// <summary>
	/// Amplitude modulation modified to interaurally flip sign after a specified number of cycles
	/// </summary>
	[PropertyChoiceTitle("Interaural Inversion", "")]
	[PropertyChoiceInfo("Amplitude modulation which interaurally flips sign after a specified number of cycles")]
	public class InterauralInversionModulator : StimulusPropertyGroup, IModulatorFeature
	{
		/// <summary>
		/// This is how many cycles occur _before_ the interaural inversion
		/// At 100 Hz, 5 cycles is 50 ms
		/// </summary>
		[AppendSelection(typeof(FixedPreInversionPeriods), typeof(RovingPreInversionPeriods), typeof(ControlledPreInversionPeriods))]
		public IPreInversionPeriods PreInversionPeriods { get; set; }

		/// <summary>
		/// Whichever ear Channel() reports gets the sign-flipped envelope. The other ear keeps the
		/// plain modulator envelope.
		/// </summary>
		[AppendSelection(typeof(LeftLeadingEar), typeof(RightLeadingEar), typeof(ReducedRandomLeadingEar))]
		[PropertyGroupTitle("Inverted Ear", "")]
		public ILeadingEar InvertedEar { get; set; }

		/// <summary>
		/// The result is always two channels. Mono input is duplicated so that both ears start from
		/// the same signal before their envelopes differ.
		/// </summary>
		IBGCStream IModulatorFeature.ApplyModulator(IBGCStream inputStream, IAmplitudeModulator modulator)
		{
			// extract the left and right audio streams
			IBGCStream leftStream;
			IBGCStream rightStream;
			// Only 1 or 2 channels are accepted. Any other count, including zero, reaches the
			// throw below.
			if (inputStream.Channels == 2)
			{
				// if the input is stereo, split it into two mono streams
				leftStream = inputStream.Split(out rightStream);
			}
			else if (inputStream.Channels == 1)
			{
				// if the input is mono, then create two mono channel clones
				leftStream = inputStream.Fork(out rightStream);
			}
			else
			{
				// GetGroupPath() ties the error to this parameter group.
				throw new ParameterizedCompositionException("Cannot handle 3+ channel streams", GetGroupPath());
			}

			// There are 2 cases. Either the inverted ear is the left or it is the right.
			// Both will have a series of a positive cycles and then then some negative cycles.

			// specify an envelope for producing the inverted cycles.
			IBGCEnvelopeStream invertedPart = new EnvelopeMultiplier( // multiplying:
				// the inversion control: if the distance of cycles since start is under the inversion point
				// the envelope is positive. If the distance is over the start point, then the envelope is negative.
				new EnvelopeConcatenator( // concatenating:
					new ConstantEnvelope(1, modulator.TimeToCycleCount(PreInversionPeriods.GetPeriodCount())), // first segment is the inversion
					new ConstantEnvelope(-1) // after which the cycles are negative
				),
				modulator.GetEnvelope()); // with the input signal (likely momentarily negative or positive)

			// specify the envelopes for the left and right ears:
			// whether the left or the right ear is the inverted one is chosen by a parameterized arg
			IBGCEnvelopeStream leftCycle;
			IBGCEnvelopeStream rightCycle;
			switch (InvertedEar.Channel())
			{
				// Both cases set both envelopes, so they are always assigned before use below.
				case AudioChannel.Left: // if the left ear has the inverted cycles: left env is inverted, right reg
					leftCycle = invertedPart;
					// The plain envelope comes from its own GetEnvelope() call rather than from
					// the instance used inside invertedPart.
					rightCycle = modulator.GetEnvelope();
					break;
				case AudioChannel.Right: // if the right ear has the inverted cycles: right env is inverted, left reg
					leftCycle = modulator.GetEnvelope();
					rightCycle = invertedPart;
					break;
				// This is reached only when Channel() is neither Left nor Right. Channel() is
				// called a second time to build the message.
				default: throw new Exception($"Unexpected AudioChannel: {InvertedEar.Channel()}");
			}

			// Left modulated channel stream
			var modulatedLeft = leftStream.ApplyEnvelope(leftCycle);
			// Right modulated channel stream
			var modulatedRight = rightStream.ApplyEnvelope(rightCycle);

			// return a single stream, which has the left and right modulated channel streams merged
			return new StreamMergeFilter(modulatedLeft, modulatedRight);
		}
	}
}
