/*
 * Routes a stream so that only the ear chosen by PassEar carries sound. Mono input is up-channeled
 * onto that channel, and stereo input first has that channel isolated. Any other channel count is
 * logged and then rejected with NotSupportedException.
 */
using System;

using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Perception;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.Transforms
{
	[PropertyChoiceTitle("Channel Mask")]
	public class ChannelMaskTransform : TransformBase
	{
		[PropertyGroupTitle("Pass Ear","")]
		[AppendSelection(typeof(LeftLeadingEar), typeof(RightLeadingEar), typeof(RandomLeadingEar))]
		public ILeadingEar PassEar { get; set; }

		protected override IBGCStream ApplyTransform(IBGCStream inputStream)
		{
			AudioChannel passChannel = PassEar.Channel();
			if (inputStream.Channels == 1)
			{
				return inputStream.SelectiveUpChannel(passChannel);
			}
			if (inputStream.Channels == 2)
			{
				// The AudioChannel value is cast to int to serve as the index of the stereo
				// channel to keep.
				return inputStream.IsolateChannel((int)passChannel).SelectiveUpChannel(passChannel);
			}
			Debug.LogError($"Unsupported channel count for ChannelMask: {inputStream.Channels}");
			throw new NotSupportedException();
		}
	}
}
