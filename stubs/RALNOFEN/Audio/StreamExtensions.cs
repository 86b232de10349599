// Working replacement of the RALNOFEN tools library: the chainable operations on audio streams.
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio.Envelopes;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Windowing;

namespace RALNOFEN.Audio
{
    public static class RALNOFENStreamExtensions
    {
        public const double StandardRMS = 0.0078125;

        public static double Duration(this IBGCStream stream) => stream.ChannelSamples / (double)stream.SamplingRate;

        // Renders a finite stream into memory.
        public static SimpleAudioClip Cache(this IBGCStream stream)
        {
            if (stream is SimpleAudioClip clip)
            {
                clip.Reset();
                return clip;
            }
            return new SimpleAudioClip(RALNOFENStream.ReadAll(stream), stream.Channels, stream.SamplingRate);
        }

        public static IBGCStream StreamCache(this IBGCStream stream) => stream.Cache();

        public static IBGCStream Scale(this IBGCStream stream, double factor) => new ScaleFilter(stream, factor);

        public static IBGCStream Scale(this IBGCStream stream, double leftFactor, double rightFactor) => new ScaleFilter(stream, leftFactor, rightFactor);

        // Scales so that the loudest channel has the given RMS.
        public static IBGCStream StandardizeRMS(this IBGCStream stream, double rms = StandardRMS)
        {
            double current = stream.GetChannelRMS().DefaultIfEmpty(0).Max();
            return current > 0 ? stream.Scale(rms / current) : stream;
        }

        // Sets the level in dB SPL through the calibration.
        public static IBGCStream Normalize(this IBGCStream stream, double level, bool safetyLimit = true) =>
            new NormalizerFilter(stream, level, Calibration.Source.Default, safetyLimit);

        public static IBGCStream Normalize(this IBGCStream stream, (double, double) levels, bool safetyLimit = true) =>
            new NormalizerFilter(stream, levels.Item1, levels.Item2, Calibration.Source.Default, safetyLimit);

        public static IBGCStream Normalize(this IBGCStream stream, double levelLeft, double levelRight, bool safetyLimit = true) =>
            new NormalizerFilter(stream, levelLeft, levelRight, Calibration.Source.Default, safetyLimit);

        // Scales down only if a sample would leave [-1, 1].
        public static IBGCStream SlowRangeFitter(this IBGCStream stream)
        {
            SimpleAudioClip clip = stream.Cache();
            float peak = clip.Samples.Length == 0 ? 0f : clip.Samples.Max(System.Math.Abs);
            return peak > 1f ? clip.Scale(1.0 / peak) : clip;
        }

        public static IBGCStream HardClip(this IBGCStream stream) =>
            new FrameFilter(stream, stream.Channels, (input, output, frame) =>
            {
                for (int c = 0; c < input.Length; c++)
                {
                    output[c] = System.Math.Max(-1f, System.Math.Min(1f, input[c]));
                }
            });

        // A mono stream in one ear (or both); a stereo stream with the other ear silenced.
        public static IBGCStream SelectiveUpChannel(this IBGCStream stream, AudioChannel channel)
        {
            if (stream.Channels == 2)
            {
                if (channel == AudioChannel.Both)
                {
                    return stream;
                }
                return stream.Scale(channel == AudioChannel.Left ? 1.0 : 0.0, channel == AudioChannel.Right ? 1.0 : 0.0);
            }
            return new UpChannelFilter(stream, 2, channel);
        }

        public static IBGCStream UpChannel(this IBGCStream stream, int channels = 2) =>
            stream.Channels == channels ? stream : new UpChannelFilter(stream, channels);

        public static IBGCStream SafeStereoUpChannel(this IBGCStream stream) =>
            stream.Channels == 1 ? new UpChannelFilter(stream, 2) : stream;

        public static IBGCStream IsolateChannel(this IBGCStream stream, int channel) =>
            stream.Channels == 1 ? stream : new ChannelIsolatorFilter(stream, channel);

        // Left channel returned, right channel out.
        public static IBGCStream Split(this IBGCStream stream, out IBGCStream right)
        {
            if (stream.Channels == 1)
            {
                return stream.Fork(out right);
            }
            ForkedStream source = new ForkedStream(stream);
            right = new ChannelIsolatorFilter(source.Fork(), 1);
            return new ChannelIsolatorFilter(source, 0);
        }

        // Two independent copies of the same stream.
        public static IBGCStream Fork(this IBGCStream stream, out IBGCStream other)
        {
            if (stream.ChannelSamples != int.MaxValue)
            {
                SimpleAudioClip clip = stream.Cache();
                other = new SimpleAudioClip(clip.Samples, clip.Channels, clip.SamplingRate);
                return clip;
            }
            ForkedStream source = new ForkedStream(stream);
            other = source.Fork();
            return source;
        }

        public static IBGCStream ApplyEnvelope(this IBGCStream stream, IBGCEnvelopeStream envelope,
            TransformRMSBehavior rmsBehavior = TransformRMSBehavior.Passthrough)
        {
            envelope.Reset();
            IBGCStream output = new FrameFilter(stream, stream.Channels, (input, result, frame) =>
            {
                if (frame == 0)
                {
                    envelope.Reset();
                }
                float gain = envelope.ReadNextSample();
                for (int c = 0; c < input.Length; c++)
                {
                    result[c] = input[c] * gain;
                }
            }, null, envelope.Samples);
            return output.ApplyRMSBehavior(stream, rmsBehavior);
        }

        // Keeps the RMS of the input where the behavior asks for it (finite streams only): MaintainRMS scales the output
        // to it, PreservePreTransformRMS leaves the samples and reports it.
        public static IBGCStream ApplyRMSBehavior(this IBGCStream output, IBGCStream input, TransformRMSBehavior rmsBehavior)
        {
            if (rmsBehavior == TransformRMSBehavior.Passthrough || output.ChannelSamples == int.MaxValue)
            {
                return output;
            }
            if (rmsBehavior == TransformRMSBehavior.PreservePreTransformRMS)
            {
                // The samples as they are; the stream reports the input's RMS (e.g. a click keeps its carrier's level)
                double[] inputRMS = input.GetChannelRMS().ToArray();
                return new FrameFilter(output, output.Channels, (i, o, frame) => Array.Copy(i, o, i.Length), () => inputRMS);
            }
            double before = input.GetChannelRMS().DefaultIfEmpty(0).Max();
            SimpleAudioClip clip = output.Cache();
            double after = clip.GetChannelRMS().DefaultIfEmpty(0).Max();
            return after > 0 && before > 0 ? clip.Scale(before / after).Cache() : clip;
        }

        // Fades both ends with the rising and falling halves of a window of windowSamples samples.
        public static IBGCStream Window(this IBGCStream stream, Function function, int windowSamples)
        {
            int ramp = System.Math.Max(1, windowSamples / 2);
            int length = stream.ChannelSamples;
            return new FrameFilter(stream, stream.Channels, (input, output, frame) =>
            {
                double gain = 1.0;
                if (frame < ramp)
                {
                    gain = WindowFunctions.Rising(function, frame / (double)ramp);
                }
                if (length != int.MaxValue && length - 1 - frame < ramp)
                {
                    gain = System.Math.Min(gain, WindowFunctions.Rising(function, (length - 1 - frame) / (double)ramp));
                }
                for (int c = 0; c < input.Length; c++)
                {
                    output[c] = (float)(input[c] * gain);
                }
            });
        }

        public static IBGCStream Window(this IBGCStream stream, Function function, double duration) =>
            stream.Window(function, (int)(duration * stream.SamplingRate));

        // Silence before and after.
        public static IBGCStream Center(this IBGCStream stream, int leadingSamples, int trailingSamples)
        {
            List<IBGCStream> parts = new List<IBGCStream>();
            if (leadingSamples > 0)
            {
                parts.Add(new SilenceStream(stream.Channels, leadingSamples));
            }
            parts.Add(stream);
            if (trailingSamples > 0)
            {
                parts.Add(new SilenceStream(stream.Channels, trailingSamples));
            }
            return parts.Count == 1 ? stream : new StreamConcatenator(parts);
        }

        public static IBGCStream Center(this IBGCStream stream, int totalChannelSamples)
        {
            int pad = System.Math.Max(0, totalChannelSamples - stream.ChannelSamples);
            return stream.Center(pad / 2, pad - pad / 2);
        }

        public static IBGCStream PadBy(this IBGCStream stream, double leadingDuration, double trailingDuration,
            TransformRMSBehavior rmsBehavior = TransformRMSBehavior.Passthrough) =>
            stream.Center((int)System.Math.Round(leadingDuration * stream.SamplingRate), (int)System.Math.Round(trailingDuration * stream.SamplingRate))
                .ApplyRMSBehavior(stream, rmsBehavior);

        public static IBGCStream PadTo(this IBGCStream stream, double duration, StreamPadder.StimulusPlacement placement,
            TransformRMSBehavior rmsBehavior = TransformRMSBehavior.Passthrough)
        {
            int pad = System.Math.Max(0, (int)System.Math.Round(duration * stream.SamplingRate) - stream.ChannelSamples);
            IBGCStream padded;
            switch (placement)
            {
                case StreamPadder.StimulusPlacement.Back: padded = stream.Center(0, pad); break;
                case StreamPadder.StimulusPlacement.Front: padded = stream.Center(pad, 0); break;
                default: padded = stream.Center(pad / 2, pad - pad / 2); break;
            }
            return padded.ApplyRMSBehavior(stream, rmsBehavior);
        }

        // Keeps duration seconds starting offset seconds in.
        public static IBGCStream Truncate(this IBGCStream stream, double duration, double offset = 0.0,
            TransformRMSBehavior rmsBehavior = TransformRMSBehavior.Passthrough)
        {
            int skip = (int)System.Math.Round(offset * stream.SamplingRate);
            int keep = (int)System.Math.Round(duration * stream.SamplingRate);
            IBGCStream source = skip > 0 ? stream.Skip(skip) : stream;
            return source.Truncate(keep).ApplyRMSBehavior(stream, rmsBehavior);
        }

        public static IBGCStream Truncate(this IBGCStream stream, int channelSamples) =>
            new FrameFilter(stream, stream.Channels, (input, output, frame) => Array.Copy(input, output, input.Length), null, channelSamples);

        // Drops the first channel samples.
        public static IBGCStream Skip(this IBGCStream stream, int channelSamples)
        {
            return new FrameFilter(new SkippingStream(stream, channelSamples), stream.Channels,
                (input, output, frame) => Array.Copy(input, output, input.Length));
        }

        private class SkippingStream : SimpleRALNOFENFilter
        {
            private readonly int skip;

            public SkippingStream(IBGCStream stream, int skip) : base(stream)
            {
                this.skip = skip;
                Reset();
            }

            public override int ChannelSamples => stream.ChannelSamples == int.MaxValue ? int.MaxValue : System.Math.Max(0, stream.ChannelSamples - skip);
            public override int TotalSamples => ChannelSamples == int.MaxValue ? int.MaxValue : ChannelSamples * Channels;
            public override void Seek(int position) => stream.Seek(position + skip * stream.Channels);
            public override void Reset() => Seek(0);
        }

        // Delays the stream by time seconds (silence first); a negative time drops the start instead.
        public static IBGCStream TimeShift(this IBGCStream stream, double time)
        {
            int samples = (int)System.Math.Round(time * stream.SamplingRate);
            if (samples > 0)
            {
                return stream.Center(samples, 0);
            }
            return samples < 0 ? stream.Skip(-samples) : stream;
        }

        public static IBGCStream Delay(this IBGCStream stream, double time) => stream.TimeShift(time);

        // Rotates a finite stream so that it starts at the given fraction of its length.
        public static IBGCStream CyclicalRotateRatio(this IBGCStream stream, double ratio)
        {
            SimpleAudioClip clip = stream.Cache();
            int channels = clip.Channels;
            int frames = clip.ChannelSamples;
            if (frames == 0)
            {
                return clip;
            }
            int shift = (int)(((ratio % 1.0) + 1.0) % 1.0 * frames) * channels;
            float[] rotated = new float[clip.Samples.Length];
            Array.Copy(clip.Samples, shift, rotated, 0, rotated.Length - shift);
            Array.Copy(clip.Samples, 0, rotated, rotated.Length - shift, shift);
            return new SimpleAudioClip(rotated, channels, clip.SamplingRate);
        }

        // Places a mono stream at an azimuth in degrees (negative left, positive right) with
        // interaural time (Woodworth head model) and level (up to 10 dB at 90 degrees) differences.
        public static IBGCStream Spatialize(this IBGCStream stream, double azimuth)
        {
            const double headRadius = 0.0875;
            const double speedOfSound = 343.0;
            double theta = System.Math.Max(-90.0, System.Math.Min(90.0, azimuth)) * System.Math.PI / 180.0;
            double itd = headRadius / speedOfSound * (System.Math.Abs(theta) + System.Math.Sin(System.Math.Abs(theta)));
            double ild = 10.0 * System.Math.Abs(System.Math.Sin(theta));
            int delay = (int)System.Math.Round(itd * stream.SamplingRate);
            double far = System.Math.Pow(10.0, -ild / 20.0);
            IBGCStream near = stream.Fork(out IBGCStream farStream);
            IBGCStream delayed = farStream.Center(delay, 0).Scale(far);
            IBGCStream direct = near.Center(0, delay);
            return theta >= 0 ? new StreamMergeFilter(delayed, direct) : new StreamMergeFilter(direct, delayed);
        }

        // Interaural time difference: the lagging ear hears the stream delay seconds later.
        public static IBGCStream ApplyITD(this IBGCStream stream, double delay, AudioChannel leadingChannel)
        {
            int samples = (int)System.Math.Round(System.Math.Abs(delay) * stream.SamplingRate);
            IBGCStream left = stream.Channels == 2 ? stream.Split(out IBGCStream right) : stream.Fork(out right);
            IBGCStream lead = leadingChannel == AudioChannel.Right ? right : left;
            IBGCStream lag = leadingChannel == AudioChannel.Right ? left : right;
            lead = lead.Center(0, samples);
            lag = lag.Center(samples, 0);
            return leadingChannel == AudioChannel.Right ? new StreamMergeFilter(lag, lead) : new StreamMergeFilter(lead, lag);
        }

        // FIR filtering with the given coefficients.
        public static IBGCStream Convolve(this IBGCStream stream, double[] coefficients,
            TransformRMSBehavior rmsBehavior = TransformRMSBehavior.Passthrough)
        {
            int channels = stream.Channels;
            double[][] history = Enumerable.Range(0, channels).Select(_ => new double[coefficients.Length]).ToArray();
            int head = 0;
            IBGCStream output = new FrameFilter(stream, channels, (input, result, frame) =>
            {
                if (frame == 0)
                {
                    foreach (double[] h in history)
                    {
                        Array.Clear(h, 0, h.Length);
                    }
                    head = 0;
                }
                head = (head + coefficients.Length - 1) % coefficients.Length;
                for (int c = 0; c < channels; c++)
                {
                    double[] h = history[c];
                    h[head] = input[c];
                    double sum = 0;
                    for (int k = 0; k < coefficients.Length; k++)
                    {
                        sum += coefficients[k] * h[(head + k) % coefficients.Length];
                    }
                    result[c] = (float)sum;
                }
            });
            return output.ApplyRMSBehavior(stream, rmsBehavior);
        }

        public static IBGCStream Concat(this IBGCStream stream, params IBGCStream[] others) =>
            new StreamConcatenator(new[] { stream }.Concat(others));

        public static IBGCStream Add(this IBGCStream stream, params IBGCStream[] others) =>
            new StreamAdder(new[] { stream }.Concat(others));
    }

    public static class StreamPadder
    {
        public enum StimulusPlacement
        {
            Front = 0,
            Center,
            Back
        }
    }
}

namespace RALNOFEN.Audio
{
    public static class StreamStateExtensions
    {
        // Prepares a stream for reading from its start.
        public static void Initialize(this IBGCStream stream) => stream.Reset();
    }
}
