// Working replacement of the RALNOFEN tools library: stream filters (pass-through base, per-frame filters, level normalizers, merging).
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALNOFEN.Audio.Filters
{
    // A filter over one input stream; by default it passes the input through unchanged.
    public abstract class SimpleRALNOFENFilter : RALNOFENStream
    {
        protected readonly IBGCStream stream;

        protected SimpleRALNOFENFilter(IBGCStream stream)
        {
            this.stream = stream;
        }

        public override int Channels => stream.Channels;
        public override int ChannelSamples => stream.ChannelSamples;
        public override int TotalSamples => stream.TotalSamples;
        public override float SamplingRate => stream.SamplingRate;
        public override int Read(float[] data, int offset, int count) => stream.Read(data, offset, count);
        public override void Seek(int position) => stream.Seek(position);
        public override void Reset() => stream.Reset();
        public override IEnumerable<double> GetChannelRMS() => stream.GetChannelRMS();
        public override void Dispose() => stream.Dispose();
    }

    // Reads the input frame by frame and writes one output frame per input frame (channel counts may differ).
    public class FrameFilter : SimpleRALNOFENFilter
    {
        public delegate void FrameFunction(float[] input, float[] output, long frame);

        private readonly int outChannels;
        private readonly FrameFunction function;
        private readonly Func<IEnumerable<double>> rms;
        private readonly int maxFrames;
        private float[] inBuffer = new float[0];
        private readonly float[] inFrame;
        private readonly float[] outFrame;
        private long frame;

        public FrameFilter(IBGCStream stream, int outChannels, FrameFunction function, Func<IEnumerable<double>> rms = null, int maxFrames = int.MaxValue)
            : base(stream)
        {
            this.outChannels = outChannels;
            this.function = function;
            this.rms = rms;
            this.maxFrames = maxFrames;
            inFrame = new float[stream.Channels];
            outFrame = new float[outChannels];
        }

        public override int Channels => outChannels;
        public override int ChannelSamples => Math.Min(stream.ChannelSamples, maxFrames);
        public override int TotalSamples => ChannelSamples == int.MaxValue ? int.MaxValue : ChannelSamples * outChannels;

        public override int Read(float[] data, int offset, int count)
        {
            int frames = (int)Math.Min(count / outChannels, (long)ChannelSamples - frame);
            if (frames <= 0)
            {
                return 0;
            }
            int inChannels = stream.Channels;
            int want = frames * inChannels;
            if (inBuffer.Length < want)
            {
                inBuffer = new float[want];
            }
            int got = 0;
            int r;
            while (got < want && (r = stream.Read(inBuffer, got, want - got)) > 0)
            {
                got += r;
            }
            frames = got / inChannels;
            for (int f = 0; f < frames; f++)
            {
                Array.Copy(inBuffer, f * inChannels, inFrame, 0, inChannels);
                function(inFrame, outFrame, frame++);
                Array.Copy(outFrame, 0, data, offset + f * outChannels, outChannels);
            }
            return frames * outChannels;
        }

        public override void Seek(int position)
        {
            frame = position / outChannels;
            stream.Seek((int)frame * stream.Channels);
        }

        public override void Reset() => Seek(0);

        public override IEnumerable<double> GetChannelRMS()
        {
            if (rms != null)
            {
                return rms();
            }
            if (ChannelSamples == int.MaxValue)
            {
                return Enumerable.Repeat(stream.GetChannelRMS().DefaultIfEmpty(0).Max(), outChannels).ToArray();
            }
            long saved = frame;
            double[] result = MeasureRMS(this);
            Seek((int)saved * outChannels);
            return result;
        }
    }

    // Multiplies each channel by a factor.
    public class ScaleFilter : FrameFilter
    {
        public ScaleFilter(IBGCStream stream, params double[] factors)
            : base(stream, stream.Channels,
                (input, output, frame) =>
                {
                    for (int c = 0; c < input.Length; c++)
                    {
                        output[c] = (float)(input[c] * factors[Math.Min(c, factors.Length - 1)]);
                    }
                },
                () => stream.GetChannelRMS().Select((x, c) => x * Math.Abs(factors[Math.Min(c, factors.Length - 1)])).ToArray())
        {
        }
    }

    // Sets a stream to a level in dB SPL through the calibration (both channels, or left and right separately).
    public class NormalizerFilter : ScaleFilter
    {
        public NormalizerFilter(IBGCStream stream, double level, bool safetyLimit = true)
            : this(stream, level, level, Calibration.Source.Default, safetyLimit) { }

        public NormalizerFilter(IBGCStream stream, double level, Calibration.Source source, bool safetyLimit = true)
            : this(stream, level, level, source, safetyLimit) { }

        public NormalizerFilter(IBGCStream stream, double levelLeft, double levelRight, Calibration.Source source, bool safetyLimit)
            : base(stream, Normalization.GetStreamFactors(stream, levelLeft, levelRight, source, safetyLimit)) { }

        // Plain per-channel factors (e.g. 1 and -1 to invert one ear).
        public NormalizerFilter(IBGCStream stream, double leftFactor, double rightFactor)
            : base(stream, leftFactor, rightFactor) { }
    }

    public class NormalizerMonoFilter : ScaleFilter
    {
        public NormalizerMonoFilter(IBGCStream stream, double level, bool safetyLimit = true)
            : base(stream, Normalization.GetStreamFactors(stream, level, level, Calibration.Source.Default, safetyLimit)) { }

        // A mono stream made stereo with a plain factor per channel.
        public NormalizerMonoFilter(IBGCStream stream, double leftFactor, double rightFactor)
            : base(new UpChannelFilter(stream, 2), leftFactor, rightFactor) { }
    }

    // Copies a mono stream into several channels; with a mask, only the chosen channel sounds.
    public class UpChannelFilter : FrameFilter
    {
        public UpChannelFilter(IBGCStream stream, int channels, AudioChannel channel = AudioChannel.Both)
            : base(stream, channels,
                (input, output, frame) =>
                {
                    for (int c = 0; c < output.Length; c++)
                    {
                        bool pass = channel == AudioChannel.Both || (int)channel == c;
                        output[c] = pass ? input[Math.Min(c, input.Length - 1)] : 0f;
                    }
                },
                () =>
                {
                    double[] rms = stream.GetChannelRMS().ToArray();
                    return Enumerable.Range(0, channels)
                        .Select(c => channel == AudioChannel.Both || (int)channel == c ? rms[Math.Min(c, rms.Length - 1)] : 0.0).ToArray();
                })
        {
        }
    }

    // Takes one channel out of a stream.
    public class ChannelIsolatorFilter : FrameFilter
    {
        public ChannelIsolatorFilter(IBGCStream stream, int channel)
            : base(stream, 1, (input, output, frame) => output[0] = input[channel],
                () => new[] { stream.GetChannelRMS().ElementAt(channel) })
        {
        }
    }

    // Interleaves mono streams into one multi-channel stream.
    public class StreamMergeFilter : RALNOFENStream
    {
        private readonly IBGCStream[] streams;
        private readonly float[] buffer = new float[1];
        private int frame;

        public StreamMergeFilter(params IBGCStream[] streams)
        {
            this.streams = streams;
        }

        public override int Channels => streams.Sum(x => x.Channels);
        public override int ChannelSamples => streams.Max(x => x.ChannelSamples);
        public override int TotalSamples => ChannelSamples == int.MaxValue ? int.MaxValue : ChannelSamples * Channels;
        public override float SamplingRate => streams[0].SamplingRate;

        public override int Read(float[] data, int offset, int count)
        {
            int channels = Channels;
            int frames = (int)Math.Min(count / channels, (long)ChannelSamples - frame);
            if (frames <= 0)
            {
                return 0;
            }
            for (int f = 0; f < frames; f++)
            {
                int c = 0;
                foreach (IBGCStream stream in streams)
                {
                    for (int k = 0; k < stream.Channels; k++)
                    {
                        data[offset + f * channels + c++] = stream.Read(buffer, 0, 1) == 1 ? buffer[0] : 0f;
                    }
                }
            }
            frame += frames;
            return frames * channels;
        }

        public override void Seek(int position)
        {
            frame = position / Channels;
            foreach (IBGCStream stream in streams)
            {
                stream.Seek(frame * stream.Channels);
            }
        }

        public override void Reset() => Seek(0);
        public override IEnumerable<double> GetChannelRMS() => streams.SelectMany(x => x.GetChannelRMS()).ToArray();

        public override void Dispose()
        {
            foreach (IBGCStream stream in streams)
            {
                stream.Dispose();
            }
        }
    }

    // Several independent readers of one source: what the source produced is kept for the others.
    public class ForkedStream : RALNOFENStream
    {
        private class Source
        {
            public IBGCStream stream;
            public readonly List<float> samples = new List<float>();
            private readonly float[] buffer = new float[4096];

            public bool Fill(long upTo)
            {
                while (samples.Count < upTo)
                {
                    int r = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, upTo - samples.Count));
                    if (r <= 0)
                    {
                        return false;
                    }
                    samples.AddRange(buffer.Take(r));
                }
                return true;
            }
        }

        private readonly Source source;
        private int position;

        public ForkedStream(IBGCStream stream)
        {
            stream.Reset();
            source = new Source { stream = stream };
        }

        private ForkedStream(Source source)
        {
            this.source = source;
        }

        public ForkedStream Fork() => new ForkedStream(source);

        public override int Channels => source.stream.Channels;
        public override int ChannelSamples => source.stream.ChannelSamples;
        public override int TotalSamples => source.stream.TotalSamples;
        public override float SamplingRate => source.stream.SamplingRate;

        public override int Read(float[] data, int offset, int count)
        {
            lock (source)
            {
                source.Fill((long)position + count);
                int n = Math.Max(0, Math.Min(count, source.samples.Count - position));
                source.samples.CopyTo(position, data, offset, n);
                position += n;
                return n;
            }
        }

        public override void Seek(int position) => this.position = position;
        public override void Reset() => position = 0;
        public override IEnumerable<double> GetChannelRMS() => source.stream.GetChannelRMS();
    }
}
