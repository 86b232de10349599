// Working replacement of the RALNOFEN tools library: stream playback on the engine's frame clock, WAV files, looping reference noise.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace RALNOFEN.Audio
{
    // Plays a stream in step with the frame clock: each Update consumes Time.deltaTime worth of samples.
    // With no sound device the samples go to the engine's output (AudioListener), and timing, looping and the
    // end-of-playback events are real.
    public class RALNOFENClipPlayer : MonoBehaviour
    {
        public event Action playbackEndedNotifier;

        private IBGCStream stream;
        private bool loop;
        private bool playing;
        private double pendingFrames;
        private float[] buffer = new float[0];
        private TaskCompletionSource<bool> completion;

        public bool IsPlaying => playing;
        public IBGCStream Stream => stream;
        public long PlayedFrames { get; private set; }
        public double PlaybackTime => stream == null ? 0.0 : PlayedFrames / (double)stream.SamplingRate;

        public void SetStream(IBGCStream stream, bool loop = false)
        {
            Stop(false);
            this.stream = stream;
            this.loop = loop || (stream != null && stream.ChannelSamples == int.MaxValue);
            stream?.Reset();
            PlayedFrames = 0;
        }

        public void Play()
        {
            if (stream == null)
            {
                return;
            }
            playing = true;
            pendingFrames = 0;
        }

        public bool PlayStream(IBGCStream stream, bool loop = false)
        {
            if (stream == null)
            {
                return false;
            }
            SetStream(stream, loop);
            Play();
            return true;
        }

        // Completes once the stream is sounding: its first frame played (or playback stopped before).
        public Task PlayStreamAsync(IBGCStream stream, bool loop = false)
        {
            PlayStream(stream, loop);
            completion = new TaskCompletionSource<bool>();
            if (!playing)
            {
                completion.SetResult(false);
            }
            return completion.Task;
        }

        public void Stop(bool notify = true)
        {
            if (!playing)
            {
                return;
            }
            playing = false;
            Finish(notify);
        }

        public void Clear()
        {
            Stop(false);
            stream = null;
            PlayedFrames = 0;
        }

        private void Finish(bool notify)
        {
            TaskCompletionSource<bool> pending = completion;
            completion = null;
            pending?.TrySetResult(true);
            if (notify)
            {
                playbackEndedNotifier?.Invoke();
            }
        }

        private void Update()
        {
            if (!playing || stream == null)
            {
                return;
            }
            pendingFrames += Time.deltaTime * stream.SamplingRate;
            int frames = (int)pendingFrames;
            pendingFrames -= frames;
            int channels = stream.Channels;
            int wanted = frames * channels;
            if (buffer.Length < wanted)
            {
                buffer = new float[wanted];
            }
            int got = 0;
            while (got < wanted)
            {
                int read = stream.Read(buffer, got, wanted - got);
                if (read > 0)
                {
                    got += read;
                    continue;
                }
                if (!loop)
                {
                    break;
                }
                stream.Reset();
                if (stream.TotalSamples == 0)
                {
                    break;
                }
            }
            PlayedFrames += got / Math.Max(1, channels);
            AudioListener.Mix(buffer, got / Math.Max(1, channels), channels);
            TaskCompletionSource<bool> sounding = completion;
            completion = null;
            sounding?.TrySetResult(true);
            if (got < wanted)
            {
                playing = false;
                Finish(true);
            }
        }
    }

    // Endless stereo noise that loops a mono buffer, cross-fading each loop end into its start.
    public class CrossFadingRefClip : RALNOFENStream
    {
        private const int FadeSamples = 2048;
        private readonly float[] samples;
        private readonly double leftFactor;
        private readonly double rightFactor;
        private readonly int period;
        private long frame;

        public CrossFadingRefClip(float[] samples, double leftFactor, double rightFactor)
        {
            this.samples = samples;
            this.leftFactor = leftFactor;
            this.rightFactor = rightFactor;
            period = Math.Max(1, samples.Length - Math.Min(FadeSamples, samples.Length / 2));
        }

        public override int Channels => 2;
        public override int ChannelSamples => int.MaxValue;
        public override int TotalSamples => int.MaxValue;

        private double Sample(long index)
        {
            if (samples.Length == 0)
            {
                return 0.0;
            }
            int fade = samples.Length - period;
            int i = (int)(index % period);
            if (index >= period && i < fade)
            {
                double w = i / (double)fade;
                return w * samples[i] + (1.0 - w) * samples[period + i];
            }
            return samples[i];
        }

        public override int Read(float[] data, int offset, int count)
        {
            int frames = count / 2;
            for (int f = 0; f < frames; f++)
            {
                double value = Sample(frame++);
                data[offset + 2 * f] = (float)(value * leftFactor);
                data[offset + 2 * f + 1] = (float)(value * rightFactor);
            }
            return frames * 2;
        }

        public override void Seek(int position) => frame = position / 2;
        public override void Reset() => frame = 0;

        public override IEnumerable<double> GetChannelRMS()
        {
            double rms = samples.Length == 0 ? 0.0 : Math.Sqrt(samples.Average(x => x * (double)x));
            return new[] { rms * Math.Abs(leftFactor), rms * Math.Abs(rightFactor) };
        }
    }

    // 16-bit or 32-bit float PCM WAV files.
    public static class WaveEncoding
    {
        public static bool LoadFile(string path, out int samplingRate, out float[] samples) =>
            LoadFile(path, out samplingRate, out samples, out _);

        // Reads interleaved samples; false when the file is missing or not a PCM WAV file.
        public static bool LoadFile(string path, out int samplingRate, out float[] samples, out int channels)
        {
            samplingRate = 44100;
            samples = null;
            channels = 1;
            if (!File.Exists(path))
            {
                return false;
            }
            try
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
                {
                    if (new string(reader.ReadChars(4)) != "RIFF")
                    {
                        return false;
                    }
                    reader.ReadInt32();
                    if (new string(reader.ReadChars(4)) != "WAVE")
                    {
                        return false;
                    }
                    int format = 1;
                    int bits = 16;
                    while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                    {
                        string id = new string(reader.ReadChars(4));
                        int size = reader.ReadInt32();
                        long next = reader.BaseStream.Position + size + (size & 1);
                        if (id == "fmt ")
                        {
                            format = reader.ReadInt16();
                            channels = reader.ReadInt16();
                            samplingRate = reader.ReadInt32();
                            reader.ReadInt32();
                            reader.ReadInt16();
                            bits = reader.ReadInt16();
                        }
                        else if (id == "data")
                        {
                            size = (int)Math.Min(size, reader.BaseStream.Length - reader.BaseStream.Position);
                            byte[] bytes = reader.ReadBytes(size);
                            samples = Decode(bytes, format, bits);
                            return samples != null;
                        }
                        reader.BaseStream.Position = next;
                    }
                }
            }
            catch (IOException)
            {
                return false;
            }
            return false;
        }

        private static float[] Decode(byte[] bytes, int format, int bits)
        {
            if (format == 3 && bits == 32)
            {
                float[] result = new float[bytes.Length / 4];
                Buffer.BlockCopy(bytes, 0, result, 0, result.Length * 4);
                return result;
            }
            if (format != 1 && format != -2)
            {
                return null;
            }
            switch (bits)
            {
                case 8:
                    return bytes.Select(b => (b - 128) / 128f).ToArray();
                case 16:
                {
                    float[] result = new float[bytes.Length / 2];
                    for (int i = 0; i < result.Length; i++)
                    {
                        result[i] = BitConverter.ToInt16(bytes, 2 * i) / 32768f;
                    }
                    return result;
                }
                case 24:
                {
                    float[] result = new float[bytes.Length / 3];
                    for (int i = 0; i < result.Length; i++)
                    {
                        int value = (bytes[3 * i] << 8 | bytes[3 * i + 1] << 16 | bytes[3 * i + 2] << 24) >> 8;
                        result[i] = value / 8388608f;
                    }
                    return result;
                }
                case 32:
                {
                    float[] result = new float[bytes.Length / 4];
                    for (int i = 0; i < result.Length; i++)
                    {
                        result[i] = BitConverter.ToInt32(bytes, 4 * i) / 2147483648f;
                    }
                    return result;
                }
                default:
                    return null;
            }
        }

        public static bool LoadRALNOFENStream(string path, out IBGCStream stream)
        {
            if (!LoadFile(path, out int samplingRate, out float[] samples, out int channels))
            {
                stream = null;
                return false;
            }
            stream = new SimpleAudioClip(samples, channels, samplingRate);
            return true;
        }

        // Writes a finite stream as 16-bit PCM.
        public static void SaveStream(string path, IBGCStream stream, bool overwrite = false)
        {
            if (!overwrite && File.Exists(path))
            {
                throw new IOException($"File already exists: {path}");
            }
            float[] samples = RALNOFENStream.ReadAll(stream);
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            int rate = (int)stream.SamplingRate;
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("RIFF".ToCharArray());
                writer.Write(36 + samples.Length * 2);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)stream.Channels);
                writer.Write(rate);
                writer.Write(rate * stream.Channels * 2);
                writer.Write((short)(stream.Channels * 2));
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(samples.Length * 2);
                foreach (float sample in samples)
                {
                    writer.Write((short)Math.Round(Math.Max(-1f, Math.Min(1f, sample)) * 32767));
                }
            }
        }
    }
}
