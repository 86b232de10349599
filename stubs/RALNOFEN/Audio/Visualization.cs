// Working replacement of the RALNOFEN tools library: plots drawn into textures, spectra and analytic (envelope) streams.
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Mathematics;
using UnityEngine;
using UnityEngine.UI;

namespace RALNOFEN.Audio.Visualization
{
    public struct PlotPoint
    {
        public double x;
        public double y;

        public PlotPoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public abstract class PlotData
    {
        public Texture2D plot;
        public Vector2 xBounds;
        public Vector2 yBounds;

        // Shows the plot in a container object (a RawImage child filling it).
        public virtual GameObject PopulateWidget(GameObject container)
        {
            GameObject image = new GameObject("Plot");
            image.transform.SetParent(container.transform, false);
            image.AddComponent<RawImage>().texture = plot;
            return image;
        }
    }

    public class SimplePlotData : PlotData
    {
    }

    public class EmptyPlotData : PlotData
    {
    }

    public static class PlotUtility
    {
        // Bresenham line, clipped to the texture.
        public static void DrawLine(int x0, int y0, int x1, int y1, Texture2D texture, Color color)
        {
            BezierCurves.PlotLine(x0, y0, x1, y1, (x, y) =>
            {
                if (x >= 0 && y >= 0 && x < texture.width && y < texture.height)
                {
                    texture.SetPixel(x, y, color);
                }
            });
        }

        // Points joined by lines on a white square, scaled to the data's bounds.
        public static PlotData GetPointAndLinePlot(List<PlotPoint> points, int size = 800, int lineThickness = 1)
        {
            Texture2D texture = new Texture2D(size, size);
            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    texture.SetPixel(i, j, Color.white);
                }
            }
            SimplePlotData data = new SimplePlotData { plot = texture };
            if (points == null || points.Count == 0)
            {
                texture.Apply();
                return data;
            }
            double minX = points.Min(p => p.x), maxX = points.Max(p => p.x);
            double minY = points.Min(p => p.y), maxY = points.Max(p => p.y);
            if (maxX == minX)
            {
                maxX = minX + 1;
            }
            if (maxY == minY)
            {
                maxY = minY + 1;
            }
            int margin = size / 20;
            Func<PlotPoint, (int, int)> scale = p => (
                margin + (int)((p.x - minX) / (maxX - minX) * (size - 2 * margin)),
                margin + (int)((p.y - minY) / (maxY - minY) * (size - 2 * margin)));
            for (int i = 0; i < points.Count; i++)
            {
                (int x, int y) = scale(points[i]);
                for (int dx = -2 * lineThickness; dx <= 2 * lineThickness; dx++)
                {
                    for (int dy = -2 * lineThickness; dy <= 2 * lineThickness; dy++)
                    {
                        DrawLine(x + dx, y + dy, x + dx, y + dy, texture, Color.blue);
                    }
                }
                if (i > 0)
                {
                    (int px, int py) = scale(points[i - 1]);
                    for (int t = -(lineThickness / 2); t <= lineThickness / 2 + (lineThickness + 1) % 2 - 1; t++)
                    {
                        DrawLine(px, py + t, x, y + t, texture, Color.black);
                    }
                }
            }
            texture.Apply();
            data.xBounds = new Vector2((float)minX, (float)maxX);
            data.yBounds = new Vector2((float)minY, (float)maxY);
            return data;
        }

        // Jet colour map of value between min (blue) and max (red).
        public static Color JetMapLimit(this double value, double min, double max)
        {
            double t = max == min ? 0.0 : Math.Max(0.0, Math.Min(1.0, (value - min) / (max - min)));
            float r = (float)Math.Max(0.0, Math.Min(1.0, 1.5 - Math.Abs(4.0 * t - 3.0)));
            float g = (float)Math.Max(0.0, Math.Min(1.0, 1.5 - Math.Abs(4.0 * t - 2.0)));
            float b = (float)Math.Max(0.0, Math.Min(1.0, 1.5 - Math.Abs(4.0 * t - 1.0)));
            return new Color(r, g, b, 1f);
        }
    }

    public static class FrequencyDomain
    {
        // Frequency of bin sample of an FFT of sampleCount points.
        public static double GetComplexSampleFrequency(int sampleCount, int sample, double samplingRate = RALNOFENStream.DefaultSamplingRate)
        {
            if (sample > sampleCount / 2)
            {
                sample -= sampleCount;
            }
            return sample * samplingRate / sampleCount;
        }

        public static Complex64[] Spectrum(float[] samples, int offset, int stride, int size)
        {
            Complex64[] data = new Complex64[size];
            for (int i = 0; i < size; i++)
            {
                int index = offset + i * stride;
                double window = 0.5 - 0.5 * Math.Cos(2 * Math.PI * i / size);
                data[i] = index < samples.Length ? samples[index] * window : 0.0;
            }
            Fourier.Forward(data);
            return data;
        }
    }

    public static class PowerSpectralDensity
    {
        // Welch estimate of one channel's power spectrum in dB over 2^log2Size-point Hann segments
        // (bins 0 .. N/2), with the reference level (the largest value) subtracted; returns the values and that reference.
        public static (double[], double) Decompose(IBGCStream stream, int log2Size, int channel)
        {
            int size = 1 << log2Size;
            float[] samples = RALNOFENStream.ReadAll(stream);
            int channels = stream.Channels;
            channel = Math.Min(channel, channels - 1);
            int frames = samples.Length / channels;
            double[] power = new double[size / 2];
            int segments = 0;
            for (int start = 0; start == 0 || start + size <= frames; start += size / 2)
            {
                Complex64[] spectrum = FrequencyDomain.Spectrum(samples, start * channels + channel, channels, size);
                for (int k = 0; k < power.Length; k++)
                {
                    power[k] += spectrum[k].MagnitudeSquared;
                }
                segments++;
            }
            double[] db = power.Select(p => 10.0 * Math.Log10(Math.Max(p / Math.Max(1, segments), 1e-30))).ToArray();
            double reference = db.Max();
            for (int k = 0; k < db.Length; k++)
            {
                db[k] -= reference;
            }
            return (db, reference);
        }
    }
}

namespace RALNOFEN.Audio
{
    // Short-time spectrum of one channel: spectralValues[window, bin] in dB.
    public class SpectralDecomp
    {
        public readonly double[,] spectralValues;
        public readonly int windowSize;
        public readonly int stepSize;
        public readonly double samplingRate;

        public SpectralDecomp(IBGCStream stream, int channel = 0, int windowSize = 1024, int stepSize = 256)
        {
            this.windowSize = windowSize;
            this.stepSize = stepSize;
            samplingRate = stream.SamplingRate;
            float[] samples = RALNOFENStream.ReadAll(stream);
            int channels = stream.Channels;
            channel = Math.Min(channel, channels - 1);
            int frames = samples.Length / channels;
            int windows = Math.Max(1, (frames - windowSize) / stepSize + 1);
            spectralValues = new double[windows, windowSize / 2];
            for (int w = 0; w < windows; w++)
            {
                Complex64[] spectrum = Visualization.FrequencyDomain.Spectrum(samples, (w * stepSize) * channels + channel, channels, windowSize);
                for (int k = 0; k < windowSize / 2; k++)
                {
                    spectralValues[w, k] = 20.0 * Math.Log10(Math.Max(spectrum[k].Magnitude * 2.0 / windowSize, 1e-15));
                }
            }
        }

        // Value at a window, linearly interpolated between the bins around a frequency.
        public double Linterp(int window, double frequency)
        {
            double bin = frequency * windowSize / samplingRate;
            int low = (int)Math.Floor(bin);
            int bins = spectralValues.GetLength(1);
            if (low < 0)
            {
                return spectralValues[window, 0];
            }
            if (low >= bins - 1)
            {
                return spectralValues[window, bins - 1];
            }
            double t = bin - low;
            return (1 - t) * spectralValues[window, low] + t * spectralValues[window, low + 1];
        }
    }
}

namespace RALNOFEN.Audio.AnalyticStreams
{
    // The analytic signal (signal + i Hilbert transform) of a finite stream, per channel, from the FFT.
    public class AnalyticStream
    {
        public readonly Complex64[][] channels;
        public readonly int length;
        public readonly float samplingRate;

        public AnalyticStream(IBGCStream stream)
        {
            float[] samples = RALNOFENStream.ReadAll(stream);
            int count = stream.Channels;
            samplingRate = stream.SamplingRate;
            length = samples.Length / count;
            int size = GeneralMath.CeilingToPowerOfTwo(Math.Max(1, length));
            channels = new Complex64[count][];
            for (int c = 0; c < count; c++)
            {
                Complex64[] data = new Complex64[size];
                for (int i = 0; i < length; i++)
                {
                    data[i] = samples[i * count + c];
                }
                Fourier.Forward(data);
                for (int k = 1; k < size; k++)
                {
                    data[k] = k < size / 2 ? data[k] * 2.0 : (k == size / 2 ? data[k] : new Complex64(0, 0));
                }
                Fourier.Inverse(data);
                channels[c] = data;
            }
        }

        // The magnitude of the analytic signal: the amplitude envelope.
        public IBGCStream ToEnvelopeStream()
        {
            float[] samples = new float[length * channels.Length];
            for (int i = 0; i < length; i++)
            {
                for (int c = 0; c < channels.Length; c++)
                {
                    samples[i * channels.Length + c] = (float)channels[c][i].Magnitude;
                }
            }
            return new SimpleAudioClip(samples, channels.Length, samplingRate);
        }
    }

    public static class AnalyticStreamExtensions
    {
        public static AnalyticStream ToAnalyticStream(this IBGCStream stream) => new AnalyticStream(stream);
    }
}
