// Stand-in for the Unity engine: AudioClip (holds samples), AudioSource (plays on the frame clock), AudioSettings, AudioListener (the output that the players mix), Microphone (records silence).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioSpeakerMode
    {
        Mono = 1,
        Stereo = 2,
        Quad = 3,
        Surround = 4,
        Mode5point1 = 5,
        Mode7point1 = 6,
        Prologic = 7
    }

    public enum AudioDataLoadState
    {
        Unloaded,
        Loading,
        Loaded,
        Failed
    }

    public sealed class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);

        private float[] data = new float[0];
        private PCMReaderCallback reader;
        private PCMSetPositionCallback setPosition;

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public bool isStreaming { get; private set; }
        public bool preloadAudioData { get; set; } = true;
        public AudioDataLoadState loadState
        {
            // This is fixed at Loaded because the clip's data is already filled in Create, whereas
            // Unity reports the real state of a clip that may still be loading or be unloaded.
            get { return AudioDataLoadState.Loaded; }
        }

        public float length
        {
            get { return frequency > 0 ? samples / (float)frequency : 0f; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return Create(name, lengthSamples, channels, frequency, stream, null, null);
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback)
        {
            return Create(name, lengthSamples, channels, frequency, stream, pcmreadercallback, null);
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream,
            PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            if (channels <= 0 || frequency <= 0 || lengthSamples <= 0)
            {
                throw new ArgumentException("AudioClip.Create: lengthSamples, channels and frequency must be positive");
            }
            AudioClip clip = new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                isStreaming = stream && pcmreadercallback != null,
                reader = pcmreadercallback,
                setPosition = pcmsetpositioncallback
            };
            if (!clip.isStreaming)
            {
                clip.data = new float[(long)lengthSamples * channels];
                if (pcmreadercallback != null)
                {
                    pcmsetpositioncallback?.Invoke(0);
                    float[] chunk = new float[Math.Min(clip.data.Length, 4096 * channels)];
                    for (int offset = 0; offset < clip.data.Length; offset += chunk.Length)
                    {
                        Array.Clear(chunk, 0, chunk.Length);
                        pcmreadercallback(chunk);
                        Array.Copy(chunk, 0, clip.data, offset, Math.Min(chunk.Length, clip.data.Length - offset));
                    }
                }
            }
            return clip;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (isStreaming || this.data.Length == 0 || offsetSamples < 0 || offsetSamples >= samples)
            {
                return false;
            }
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++)
            {
                this.data[(start + i) % this.data.Length] = data[i];
            }
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            if (offsetSamples < 0 || offsetSamples >= samples)
            {
                return false;
            }
            if (isStreaming)
            {
                setPosition?.Invoke(offsetSamples);
                reader(data);
                return true;
            }
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = this.data[(start + i) % this.data.Length];
            }
            return true;
        }

        public bool LoadAudioData()
        {
            // Both methods return true without loading or freeing anything, whereas Unity loads or
            // releases the clip's sample data.
            return true;
        }

        public bool UnloadAudioData()
        {
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private double startDsp;
        private double pausedPosition;
        private bool playing;
        private bool paused;
        private float pitchField = 1f;
        private double oneShotEnd;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public bool bypassEffects { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }

        public float pitch
        {
            get { return pitchField; }
            set
            {
                double position = Position();
                pitchField = value;
                if (playing && !paused)
                {
                    startDsp = AudioSettings.dspTime - position / Math.Max(1e-6, Math.Abs(pitchField));
                }
            }
        }

        private double Position()
        {
            if (!playing)
            {
                return 0.0;
            }
            if (paused)
            {
                return pausedPosition;
            }
            return Math.Max(0.0, (AudioSettings.dspTime - startDsp) * Math.Abs(pitchField));
        }

        private double ClipLength
        {
            get { return clip != null ? clip.length : 0.0; }
        }

        public bool isPlaying
        {
            get
            {
                if (AudioSettings.dspTime < oneShotEnd)
                {
                    return true;
                }
                if (!playing || paused || clip == null)
                {
                    return false;
                }
                if (loop || Position() < ClipLength)
                {
                    return true;
                }
                playing = false;
                return false;
            }
        }

        public float time
        {
            get
            {
                double position = Position();
                double length = ClipLength;
                if (length <= 0.0)
                {
                    return 0f;
                }
                if (loop)
                {
                    return (float)(position % length);
                }
                return position < length ? (float)position : 0f;
            }
            set
            {
                double position = Math.Max(0.0, value);
                if (paused)
                {
                    pausedPosition = position;
                }
                else
                {
                    startDsp = AudioSettings.dspTime - position / Math.Max(1e-6, Math.Abs(pitchField));
                }
            }
        }

        public int timeSamples
        {
            get { return clip != null ? (int)(time * clip.frequency) : 0; }
            set { time = clip != null ? value / (float)clip.frequency : 0f; }
        }

        public void Play()
        {
            PlayScheduled(AudioSettings.dspTime);
        }

        public void Play(ulong delay)
        {
            PlayScheduled(AudioSettings.dspTime + delay / (double)AudioSettings.outputSampleRate);
        }

        public void PlayDelayed(float delay)
        {
            PlayScheduled(AudioSettings.dspTime + Math.Max(0f, delay));
        }

        /// <summary>
        /// Starting only records the start time and sets flags, and the source writes no samples
        /// anywhere; its position is derived from dspTime, whereas Unity actually plays the clip.
        /// </summary>
        public void PlayScheduled(double time)
        {
            if (clip == null)
            {
                return;
            }
            startDsp = time;
            playing = true;
            paused = false;
        }

        public void SetScheduledStartTime(double time)
        {
            startDsp = time;
        }

        public void SetScheduledEndTime(double time)
        {
            // The stop is checked once per frame through EngineHost, so it lands on the first
            // frame whose dspTime reaches time rather than on the exact sample as in Unity.
            EngineHost.RunNextFrame(() => StopAt(time));
        }

        private void StopAt(double time)
        {
            if (!playing)
            {
                return;
            }
            if (AudioSettings.dspTime >= time)
            {
                Stop();
            }
            else
            {
                EngineHost.RunNextFrame(() => StopAt(time));
            }
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null)
            {
                // The one-shot clip is not played and volumeScale is ignored; isPlaying only stays
                // true until the clip's length has passed, whereas Unity mixes the clip in at that
                // volume.
                oneShotEnd = Math.Max(oneShotEnd, AudioSettings.dspTime + clip.length);
            }
        }

        public void Stop()
        {
            oneShotEnd = 0.0;
            playing = false;
            paused = false;
        }

        public void Pause()
        {
            if (playing && !paused)
            {
                pausedPosition = Position();
                paused = true;
            }
        }

        public void UnPause()
        {
            if (playing && paused)
            {
                paused = false;
                startDsp = AudioSettings.dspTime - pausedPosition / Math.Max(1e-6, Math.Abs(pitchField));
            }
        }

        private void OnEnable()
        {
            if (playOnAwake && clip != null)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            Stop();
        }
    }

    public struct AudioConfiguration
    {
        public AudioSpeakerMode speakerMode;
        public int dspBufferSize;
        public int sampleRate;
        public int numRealVoices;
        public int numVirtualVoices;
    }

    public sealed class AudioSettings
    {
        public delegate void AudioConfigurationChangeHandler(bool deviceWasChanged);

        private static AudioConfiguration configuration = new AudioConfiguration
        {
            speakerMode = AudioSpeakerMode.Stereo,
            dspBufferSize = 1024,
            sampleRate = 44100,
            numRealVoices = 32,
            numVirtualVoices = 512
        };

        public static event AudioConfigurationChangeHandler OnAudioConfigurationChanged;

        public static double dspTime
        {
            // This follows the frame clock and advances once per frame, whereas Unity's dspTime
            // counts the samples the audio system has processed.
            get { return Time.unscaledTime; }
        }

        public static int outputSampleRate
        {
            get { return configuration.sampleRate; }
        }

        public static AudioSpeakerMode speakerMode
        {
            get { return configuration.speakerMode; }
        }

        public static AudioSpeakerMode driverCapabilities
        {
            // This is a fixed value, whereas Unity reports what the output device supports.
            get { return AudioSpeakerMode.Mode7point1; }
        }

        public static AudioConfiguration GetConfiguration()
        {
            return configuration;
        }

        public static bool Reset(AudioConfiguration config)
        {
            configuration = config;
            OnAudioConfigurationChanged?.Invoke(false);
            return true;
        }

        public static void GetDSPBufferSize(out int bufferLength, out int numBuffers)
        {
            bufferLength = configuration.dspBufferSize;
            // This always reports 4 buffers, whereas Unity reports the audio system's real buffer
            // count.
            numBuffers = 4;
        }
    }

    public sealed class AudioListener : Behaviour
    {
        // The engine's output of the last frames, left and right: each frame starts silent, what plays in it is mixed in
        // (Mix), and GetOutputData reads the frames played before the current one.
        private const int OutputLength = 1 << 16;
        private static readonly float[][] output = { new float[OutputLength], new float[OutputLength] };
        private static long frameStart;
        private static int frameLength;
        private static double pendingFrames;

        /// <summary>
        /// Neither volume nor pause changes what Mix adds or what any AudioSource does in this
        /// stub, whereas in Unity they scale and pause the listened output.
        /// </summary>
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }

        // The most recent output samples of a channel (0 left, 1 right), oldest first.
        public static void GetOutputData(float[] samples, int channel)
        {
            lock (output)
            {
                for (int i = 0; i < samples.Length; i++)
                {
                    samples[i] = output[channel][(frameStart - samples.Length + i + OutputLength) % OutputLength];
                }
            }
        }

        // What a player plays in the current frame: frames of interleaved samples, a mono one on both sides.
        public static void Mix(float[] data, int frames, int channels)
        {
            lock (output)
            {
                for (int i = 0; i < Math.Min(frames, frameLength); i++)
                {
                    output[0][(frameStart + i) % OutputLength] += data[i * channels];
                    output[1][(frameStart + i) % OutputLength] += data[i * channels + Math.Min(1, channels - 1)];
                }
            }
        }

        internal static void NextFrame(float deltaTime)
        {
            lock (output)
            {
                frameStart += frameLength;
                pendingFrames += deltaTime * AudioSettings.outputSampleRate;
                frameLength = Math.Min((int)pendingFrames, OutputLength);
                pendingFrames -= (int)pendingFrames;
                for (int i = 0; i < frameLength; i++)
                {
                    output[0][(frameStart + i) % OutputLength] = output[1][(frameStart + i) % OutputLength] = 0f;
                }
            }
        }
    }

    public static class Microphone
    {
        private class Recording
        {
            public AudioClip clip;
            public bool loop;
            public double start;
        }

        private const string DefaultDevice = "Stand-in microphone";
        private static readonly Dictionary<string, Recording> recordings = new Dictionary<string, Recording>();

        public static string[] devices
        {
            get { return new[] { DefaultDevice }; }
        }

        private static string Key(string deviceName)
        {
            return string.IsNullOrEmpty(deviceName) ? DefaultDevice : deviceName;
        }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            // The clip stays silent because no samples are ever recorded, and any device name is
            // accepted; Unity fills the clip with input from the named device.
            AudioClip clip = AudioClip.Create("Microphone", Math.Max(1, lengthSec * frequency), 1, frequency, false);
            recordings[Key(deviceName)] = new Recording { clip = clip, loop = loop, start = AudioSettings.dspTime };
            return clip;
        }

        public static void End(string deviceName)
        {
            recordings.Remove(Key(deviceName));
        }

        public static bool IsRecording(string deviceName)
        {
            if (!recordings.TryGetValue(Key(deviceName), out Recording r))
            {
                return false;
            }
            if (!r.loop && (AudioSettings.dspTime - r.start) >= r.clip.length)
            {
                recordings.Remove(Key(deviceName));
                return false;
            }
            return true;
        }

        public static int GetPosition(string deviceName)
        {
            if (!IsRecording(deviceName))
            {
                return 0;
            }
            Recording r = recordings[Key(deviceName)];
            long position = (long)((AudioSettings.dspTime - r.start) * r.clip.frequency);
            return (int)(position % r.clip.samples);
        }

        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            minFreq = 0;
            maxFreq = 0;
        }
    }
}
