// Working replacement of the RALNOFEN tools library: biquad filters and band-splitting transforms (Carlile shuffle, noise vocoder).
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio.Visualization;
using RALNOFEN.Mathematics;

namespace RALNOFEN.Audio.Filters
{
    // Second-order IIR sections (RBJ audio-EQ cookbook).
    public static class SpecializedFilterExtensions
    {
        public static IBGCStream BiQuadLowpassFilter(this IBGCStream stream, double criticalFrequency, double qFactor = 0.7071,
            TransformRMSBehavior rmsBehavior = TransformRMSBehavior.Passthrough) =>
            stream.BiQuad(criticalFrequency, qFactor, (cos, alpha) => ((1 - cos) / 2, 1 - cos, (1 - cos) / 2), rmsBehavior);

        public static IBGCStream BiQuadHighpassFilter(this IBGCStream stream, double criticalFrequency, double qFactor = 0.7071,
            TransformRMSBehavior rmsBehavior = TransformRMSBehavior.Passthrough) =>
            stream.BiQuad(criticalFrequency, qFactor, (cos, alpha) => ((1 + cos) / 2, -(1 + cos), (1 + cos) / 2), rmsBehavior);

        public static IBGCStream BiQuadBandpassFilter(this IBGCStream stream, double criticalFrequency, double qFactor = 0.7071,
            TransformRMSBehavior rmsBehavior = TransformRMSBehavior.Passthrough) =>
            stream.BiQuad(criticalFrequency, qFactor, (cos, alpha) => (alpha, 0, -alpha), rmsBehavior);

        public static IBGCStream BiQuadNotchFilter(this IBGCStream stream, double criticalFrequency, double qFactor = 0.7071,
            TransformRMSBehavior rmsBehavior = TransformRMSBehavior.Passthrough) =>
            stream.BiQuad(criticalFrequency, qFactor, (cos, alpha) => (1, -2 * cos, 1), rmsBehavior);

        private static IBGCStream BiQuad(this IBGCStream stream, double frequency, double q,
            Func<double, double, (double, double, double)> numerator, TransformRMSBehavior rmsBehavior)
        {
            double w0 = 2 * Math.PI * frequency / stream.SamplingRate;
            double cos = Math.Cos(w0);
            double alpha = Math.Sin(w0) / (2 * q);
            (double b0, double b1, double b2) = numerator(cos, alpha);
            double a0 = 1 + alpha;
            double a1 = -2 * cos;
            double a2 = 1 - alpha;
            b0 /= a0;
            b1 /= a0;
            b2 /= a0;
            a1 /= a0;
            a2 /= a0;
            int channels = stream.Channels;
            double[] x1 = new double[channels], x2 = new double[channels], y1 = new double[channels], y2 = new double[channels];
            IBGCStream output = new FrameFilter(stream, channels, (input, result, frame) =>
            {
                if (frame == 0)
                {
                    Array.Clear(x1, 0, channels);
                    Array.Clear(x2, 0, channels);
                    Array.Clear(y1, 0, channels);
                    Array.Clear(y2, 0, channels);
                }
                for (int c = 0; c < channels; c++)
                {
                    double y = b0 * input[c] + b1 * x1[c] + b2 * x2[c] - a1 * y1[c] - a2 * y2[c];
                    x2[c] = x1[c];
                    x1[c] = input[c];
                    y2[c] = y1[c];
                    y1[c] = y;
                    result[c] = (float)y;
                }
            });
            return output.ApplyRMSBehavior(stream, rmsBehavior);
        }
    }

    public static class BandProcessing
    {
        // The part of a mono signal between two frequencies (FFT, bins outside zeroed).
        public static float[] BandPass(float[] samples, double lower, double upper, double samplingRate)
        {
            int size = GeneralMath.CeilingToPowerOfTwo(Math.Max(1, samples.Length));
            Complex64[] data = new Complex64[size];
            for (int i = 0; i < samples.Length; i++)
            {
                data[i] = samples[i];
            }
            Fourier.Forward(data);
            for (int k = 0; k < size; k++)
            {
                double f = Math.Abs(FrequencyDomain.GetComplexSampleFrequency(size, k, samplingRate));
                if (f < lower || f >= upper)
                {
                    data[k] = 0.0;
                }
            }
            Fourier.Inverse(data);
            float[] result = new float[samples.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (float)data[i].Real;
            }
            return result;
        }

        public static IEnumerable<double> ExponentialEdges(double lower, double upper, int bandCount) =>
            Enumerable.Range(0, bandCount + 1).Select(i => lower * Math.Pow(upper / lower, i / (double)bandCount));

        // Splits a mono stream at the band edges, runs each band through a function and sums the results.
        public static IBGCStream ProcessBands(IBGCStream stream, IEnumerable<double> bandEdges, Func<float[], double, double, float[]> process,
            TransformRMSBehavior rmsBehavior)
        {
            float[] samples = RALNOFENStream.ReadAll(stream);
            double[] edges = bandEdges.ToArray();
            float[] sum = new float[samples.Length];
            for (int b = 0; b + 1 < edges.Length; b++)
            {
                float[] band = BandPass(samples, edges[b], edges[b + 1], stream.SamplingRate);
                float[] processed = process(band, edges[b], edges[b + 1]);
                for (int i = 0; i < sum.Length; i++)
                {
                    sum[i] += processed[i];
                }
            }
            return new SimpleAudioClip(sum, 1, stream.SamplingRate).ApplyRMSBehavior(stream, rmsBehavior);
        }
    }
}

namespace RALNOFEN.Audio
{
    using RALNOFEN.Audio.Filters;

    public static class SpectralTransformExtensions
    {
        // Carlile and Corkhill (2015): each spectral band is rotated cyclically in time by a random amount.
        public static IBGCStream CarlileShuffle(this IBGCStream stream, IEnumerable<double> bandEdges,
            TransformRMSBehavior rmsBehavior, Random randomizer) =>
            BandProcessing.ProcessBands(stream, bandEdges, (band, lower, upper) =>
            {
                int shift = band.Length == 0 ? 0 : randomizer.Next(band.Length);
                float[] rotated = new float[band.Length];
                for (int i = 0; i < band.Length; i++)
                {
                    rotated[i] = band[(i + shift) % band.Length];
                }
                return rotated;
            }, rmsBehavior);

        // Noise vocoder: the envelope of each band (smoothed over fftSize / overlapRatio samples) modulates
        // noise filtered to the same band, at the band's RMS.
        public static IBGCStream NoiseVocode(this IBGCStream stream, double lowerBound, double upperBound, int bandCount,
            int fftSize, int overlapRatio, TransformRMSBehavior rmsBehavior, Random randomizer)
        {
            int smoothing = Math.Max(1, fftSize / Math.Max(1, overlapRatio));
            return BandProcessing.ProcessBands(stream, BandProcessing.ExponentialEdges(lowerBound, upperBound, bandCount), (band, lower, upper) =>
            {
                float[] envelope = ((IBGCStream)new SimpleAudioClip(band, 1, stream.SamplingRate)).ToAnalyticEnvelope();
                float[] smooth = new float[envelope.Length];
                double running = 0;
                for (int i = 0; i < envelope.Length; i++)
                {
                    running += envelope[i] - (i >= smoothing ? envelope[i - smoothing] : 0f);
                    smooth[i] = (float)(running / Math.Min(i + 1, smoothing));
                }
                float[] noise = new float[band.Length];
                for (int i = 0; i < noise.Length; i++)
                {
                    noise[i] = (float)randomizer.NextGaussian();
                }
                noise = BandProcessing.BandPass(noise, lower, upper, stream.SamplingRate);
                double noiseRMS = Math.Sqrt(noise.Average(x => x * (double)x) + 1e-30);
                float[] result = new float[band.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = (float)(noise[i] / noiseRMS * smooth[i]);
                }
                double bandRMS = Math.Sqrt(band.Average(x => x * (double)x));
                double resultRMS = Math.Sqrt(result.Average(x => x * (double)x) + 1e-30);
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = (float)(result[i] * bandRMS / resultRMS);
                }
                return result;
            }, rmsBehavior);
        }

        private static float[] ToAnalyticEnvelope(this IBGCStream stream)
        {
            IBGCStream envelope = AnalyticStreams.AnalyticStreamExtensions.ToAnalyticStream(stream).ToEnvelopeStream();
            return RALNOFENStream.ReadAll(envelope);
        }

        // Pads every stream with silence on both sides to one common length (at least minimumDuration seconds).
        public static IEnumerable<IBGCStream> EqualizeAndCenter(this IEnumerable<IBGCStream> streams, double minimumDuration = 0.0)
        {
            IBGCStream[] all = streams.ToArray();
            if (all.Length == 0)
            {
                return all;
            }
            int target = Math.Max(all.Max(x => x.ChannelSamples), (int)Math.Round(minimumDuration * all[0].SamplingRate));
            return all.Select(x => x.Center(target)).ToArray();
        }

        public static string ToPresentationName(this AudioChannel channel)
        {
            switch (channel)
            {
                case AudioChannel.Left: return "Left";
                case AudioChannel.Right: return "Right";
                default: return "Both";
            }
        }

        // Real part of value * e^(i angle).
        public static double RealRotation(this Complex64 value, double angle) =>
            value.Real * Math.Cos(angle) - value.Imaginary * Math.Sin(angle);
    }
}

namespace RALNOFEN.Audio.Perception
{
    public enum FrequencyDistribution
    {
        Exponential,
        Linear
    }
}
