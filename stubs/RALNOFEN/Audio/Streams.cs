// Working replacement of the RALNOFEN tools library: the audio stream type, its bases and the basic streams.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALNOFEN.Audio
{
    // Audio is float samples interleaved by channel. ChannelSamples == int.MaxValue marks an endless stream.
    public interface IBGCStream : IDisposable
    {
        int Channels { get; }
        int TotalSamples { get; }
        int ChannelSamples { get; }
        float SamplingRate { get; }
        int Read(float[] data, int offset, int count);
        void Seek(int position);
        void Reset();
        IEnumerable<double> GetChannelRMS();
    }

    public enum AudioChannel
    {
        Left = 0,
        Right = 1,
        Both = 2,
        LEFT = Left,
        RIGHT = Right,
        Stereo = Both
    }

    public enum TransformRMSBehavior
    {
        Passthrough = 0,
        PreservePreTransformRMS,
        MaintainRMS,
        RETAIN_INPUT_RMS = MaintainRMS
    }

    public class StreamCompositionException : Exception
    {
        public StreamCompositionException(string message) : base(message) { }
    }

    public static class AudioChannelExtensions
    {
        public static AudioChannel Flip(this AudioChannel channel)
        {
            switch (channel)
            {
                case AudioChannel.Left: return AudioChannel.Right;
                case AudioChannel.Right: return AudioChannel.Left;
                default: return channel;
            }
        }
    }

    public abstract class RALNOFENStream : IBGCStream
    {
        public const float DefaultSamplingRate = 44100f;

        public abstract int Channels { get; }
        public abstract int TotalSamples { get; }
        public abstract int ChannelSamples { get; }
        public virtual float SamplingRate => DefaultSamplingRate;
        public abstract int Read(float[] data, int offset, int count);
        public abstract void Seek(int position);
        public abstract void Reset();
        public abstract IEnumerable<double> GetChannelRMS();
        public virtual void Dispose() { }

        // RMS of each channel of a finite stream, read from its start; leaves the stream reset.
        public static double[] MeasureRMS(IBGCStream stream)
        {
            int channels = stream.Channels;
            double[] sums = new double[channels];
            long frames = 0;
            stream.Reset();
            float[] buffer = new float[4096 * channels];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < read; i++)
                {
                    sums[i % channels] += buffer[i] * (double)buffer[i];
                }
                frames += read / channels;
            }
            stream.Reset();
            return sums.Select(s => frames == 0 ? 0.0 : Math.Sqrt(s / frames)).ToArray();
        }

        // All the samples of a finite stream, read from its start; leaves the stream reset.
        public static float[] ReadAll(IBGCStream stream)
        {
            if (stream.ChannelSamples == int.MaxValue)
            {
                throw new StreamCompositionException("Cannot render an endless stream");
            }
            stream.Reset();
            float[] data = new float[stream.TotalSamples];
            int offset = 0;
            int read;
            while (offset < data.Length && (read = stream.Read(data, offset, data.Length - offset)) > 0)
            {
                offset += read;
            }
            stream.Reset();
            return data;
        }
    }

    // A stream over an array of interleaved samples.
    public class SimpleAudioClip : RALNOFENStream
    {
        private readonly float sampleRate;
        private int position;
        private double[] rms;

        public float[] Samples { get; }
        public override int Channels { get; }
        public override int TotalSamples => Samples.Length;
        public override int ChannelSamples => Samples.Length / Channels;
        public override float SamplingRate => sampleRate;

        public SimpleAudioClip(float[] samples, int channels = 1, float samplingRate = DefaultSamplingRate)
        {
            Samples = samples;
            Channels = channels;
            sampleRate = samplingRate;
        }

        public override int Read(float[] data, int offset, int count)
        {
            int n = Math.Max(0, Math.Min(count, Samples.Length - position));
            Array.Copy(Samples, position, data, offset, n);
            position += n;
            return n;
        }

        public override void Seek(int position) => this.position = Math.Max(0, Math.Min(position, Samples.Length));
        public override void Reset() => position = 0;

        public override IEnumerable<double> GetChannelRMS()
        {
            if (rms == null)
            {
                double[] sums = new double[Channels];
                for (int i = 0; i < Samples.Length; i++)
                {
                    sums[i % Channels] += Samples[i] * (double)Samples[i];
                }
                int frames = Math.Max(1, ChannelSamples);
                rms = sums.Select(s => Math.Sqrt(s / frames)).ToArray();
            }
            return rms;
        }
    }

    public class SilenceStream : RALNOFENStream
    {
        private readonly int channelSamples;
        private int position;

        public override int Channels { get; }
        public override int ChannelSamples => channelSamples;
        public override int TotalSamples => channelSamples == int.MaxValue ? int.MaxValue : channelSamples * Channels;

        public SilenceStream(int channels, int channelSamples)
        {
            Channels = channels;
            this.channelSamples = channelSamples;
        }

        public override int Read(float[] data, int offset, int count)
        {
            int n = Math.Max(0, Math.Min(count, TotalSamples - position));
            Array.Clear(data, offset, n);
            position += n;
            return n;
        }

        public override void Seek(int position) => this.position = position;
        public override void Reset() => position = 0;
        public override IEnumerable<double> GetChannelRMS() => new double[Channels];
    }

    // Plays its streams one after the other; all must have the same channel count.
    public class StreamConcatenator : RALNOFENStream
    {
        private readonly List<IBGCStream> streams = new List<IBGCStream>();
        private int current;
        private int position;

        public StreamConcatenator(params IBGCStream[] streams) : this((IEnumerable<IBGCStream>)streams) { }

        public StreamConcatenator(IEnumerable<IBGCStream> streams)
        {
            foreach (IBGCStream stream in streams)
            {
                AddStream(stream);
            }
        }

        public void AddStream(IBGCStream stream)
        {
            if (streams.Count > 0 && stream.Channels != streams[0].Channels)
            {
                throw new StreamCompositionException($"Cannot concatenate streams of {streams[0].Channels} and {stream.Channels} channels");
            }
            stream.Reset();
            streams.Add(stream);
        }

        public override int Channels => streams.Count == 0 ? 1 : streams[0].Channels;
        public override float SamplingRate => streams.Count == 0 ? DefaultSamplingRate : streams[0].SamplingRate;

        public override int ChannelSamples
        {
            get
            {
                long total = 0;
                foreach (IBGCStream stream in streams)
                {
                    if (stream.ChannelSamples == int.MaxValue)
                    {
                        return int.MaxValue;
                    }
                    total += stream.ChannelSamples;
                }
                return (int)Math.Min(total, int.MaxValue);
            }
        }

        public override int TotalSamples => ChannelSamples == int.MaxValue ? int.MaxValue : ChannelSamples * Channels;

        public override int Read(float[] data, int offset, int count)
        {
            int read = 0;
            while (read < count && current < streams.Count)
            {
                int n = streams[current].Read(data, offset + read, count - read);
                if (n <= 0)
                {
                    current++;
                    continue;
                }
                read += n;
            }
            position += read;
            return read;
        }

        public override void Seek(int position)
        {
            this.position = position;
            int remaining = position;
            current = streams.Count;
            for (int i = 0; i < streams.Count; i++)
            {
                int size = streams[i].TotalSamples;
                if (remaining < size)
                {
                    current = i;
                    streams[i].Seek(remaining);
                    for (int j = i + 1; j < streams.Count; j++)
                    {
                        streams[j].Reset();
                    }
                    return;
                }
                remaining -= size;
            }
        }

        public override void Reset() => Seek(0);

        public override IEnumerable<double> GetChannelRMS()
        {
            double[] sums = new double[Channels];
            double frames = 0;
            foreach (IBGCStream stream in streams)
            {
                double[] rms = stream.GetChannelRMS().ToArray();
                for (int c = 0; c < sums.Length && c < rms.Length; c++)
                {
                    sums[c] += rms[c] * rms[c] * stream.ChannelSamples;
                }
                frames += stream.ChannelSamples;
            }
            return sums.Select(s => frames == 0 ? 0.0 : Math.Sqrt(s / frames)).ToArray();
        }

        public override void Dispose()
        {
            foreach (IBGCStream stream in streams)
            {
                stream.Dispose();
            }
        }
    }

    // Mixes its streams sample by sample; a mono stream mixed into a stereo one plays in both channels.
    public class StreamAdder : RALNOFENStream
    {
        private readonly List<IBGCStream> streams = new List<IBGCStream>();
        private float[] buffer = new float[0];
        private int position;

        public StreamAdder(params IBGCStream[] streams) : this((IEnumerable<IBGCStream>)streams) { }

        public StreamAdder(IEnumerable<IBGCStream> streams)
        {
            foreach (IBGCStream stream in streams)
            {
                AddStream(stream);
            }
        }

        public void AddStream(IBGCStream stream)
        {
            stream.Reset();
            streams.Add(stream);
        }

        public override int Channels => streams.Count == 0 ? 1 : streams.Max(x => x.Channels);
        public override float SamplingRate => streams.Count == 0 ? DefaultSamplingRate : streams[0].SamplingRate;
        public override int ChannelSamples => streams.Count == 0 ? 0 : streams.Max(x => x.ChannelSamples);
        public override int TotalSamples => ChannelSamples == int.MaxValue ? int.MaxValue : ChannelSamples * Channels;

        public override int Read(float[] data, int offset, int count)
        {
            int channels = Channels;
            int n = (int)Math.Min(count, (long)TotalSamples - position);
            n -= n % channels;
            if (n <= 0)
            {
                return 0;
            }
            Array.Clear(data, offset, n);
            int frames = n / channels;
            foreach (IBGCStream stream in streams)
            {
                int sc = stream.Channels;
                int want = frames * sc;
                if (buffer.Length < want)
                {
                    buffer = new float[want];
                }
                int got = 0;
                int r;
                while (got < want && (r = stream.Read(buffer, got, want - got)) > 0)
                {
                    got += r;
                }
                for (int f = 0; f < got / sc; f++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        data[offset + f * channels + c] += buffer[f * sc + (sc == 1 ? 0 : Math.Min(c, sc - 1))];
                    }
                }
            }
            position += n;
            return n;
        }

        public override void Seek(int position)
        {
            this.position = position;
            int frame = position / Channels;
            foreach (IBGCStream stream in streams)
            {
                stream.Seek(frame * stream.Channels);
            }
        }

        public override void Reset() => Seek(0);

        public override IEnumerable<double> GetChannelRMS()
        {
            if (ChannelSamples == int.MaxValue)
            {
                double[] sums = new double[Channels];
                foreach (IBGCStream stream in streams)
                {
                    double[] rms = stream.GetChannelRMS().ToArray();
                    for (int c = 0; c < sums.Length; c++)
                    {
                        double value = rms.Length == 1 ? rms[0] : rms[Math.Min(c, rms.Length - 1)];
                        sums[c] += value * value;
                    }
                }
                return sums.Select(Math.Sqrt).ToArray();
            }
            int saved = position;
            double[] result = MeasureRMS(this);
            Seek(saved);
            return result;
        }

        public override void Dispose()
        {
            foreach (IBGCStream stream in streams)
            {
                stream.Dispose();
            }
        }
    }
}
