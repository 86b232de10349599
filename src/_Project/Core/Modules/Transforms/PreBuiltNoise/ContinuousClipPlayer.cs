/*
 * Plays a continuous noise clip through a single scene component reached by static methods. Awake
 * stores the latest instance. Play sets the level and channel, rebuilding the clip only when
 * either has changed, then starts playback; Stop and Clear act on the clip player. All three do
 * nothing when no instance exists.
 */
using RALNOFEN.Audio;
using UnityEngine;

namespace Stimuli.PreBuiltNoise
{
	public class ContinuousClipPlayer : MonoBehaviour
	{
		private static ContinuousClipPlayer instance;
		private void Awake()
		{
			instance = this;
		}

		public void Initialize(double level, AudioChannel channel)
		{
			if (this.level == level && this.channel == channel) return;

			this.level = level;
			this.channel = channel;
			Normalization.GetAmplitudeFactors(level, level, out var leftAmplitude, out var rightAmplitude,
											   RALNOFEN.Audio.Calibration.Source.MCLD, StimulusCollectionRenderer.cachedSafetyLimit);
			// Both ears get amplitude factors for the same level; a single channel silences the
			// other side, and an unexpected value logs an error but keeps both sides.
			switch (channel)
			{
				case AudioChannel.Left: rightAmplitude = 0; break;
				case AudioChannel.Right: leftAmplitude = 0; break;
				case AudioChannel.Stereo: break;
				default: Debug.LogError($"Unexpected AudioChannel: {channel}"); break;
			}
			clipPlayer.SetStream(PreBuiltNoiseLibrary.GetContinuousRefClip(leftAmplitude, rightAmplitude));
		}

		public static void Play(double level, AudioChannel channel = AudioChannel.Stereo)
		{
			if(instance != null)
				instance._Play(level,channel);
		}

		public static void Stop()
		{
			if (instance != null && instance.clipPlayer != null)
			{
				instance.clipPlayer.Stop();
			}
		}

		public static void Clear()
		{
			if (instance != null && instance.clipPlayer != null)
			{
				instance.clipPlayer.Clear();
			}
		}

		private AudioChannel channel = AudioChannel.Stereo;
		[SerializeField] private RALNOFENClipPlayer clipPlayer;
		private double level;

		private void _Play(double level, AudioChannel channel)
		{
			Initialize(level,channel);
			clipPlayer.Play();
		}
	}
}
