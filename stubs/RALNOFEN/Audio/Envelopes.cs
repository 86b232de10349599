// Working replacement of the RALNOFEN tools library: amplitude envelopes and window functions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALNOFEN.Audio.Windowing
{
    public enum Function
    {
        Square = 0,
        Linear,
        Sine,
        Hann,
        Hamming,
        Blackman,
        Gaussian
    }

    public static class WindowFunctions
    {
        // Value of a rising half-window at x in [0, 1] (0 at the start, 1 at the top).
        public static double Rising(Function function, double x)
        {
            x = System.Math.Max(0.0, System.Math.Min(1.0, x));
            switch (function)
            {
                case Function.Square: return 1.0;
                case Function.Linear: return x;
                case Function.Sine: return System.Math.Sin(0.5 * System.Math.PI * x);
                case Function.Hann: return 0.5 - 0.5 * System.Math.Cos(System.Math.PI * x);
                case Function.Hamming: return 0.54 - 0.46 * System.Math.Cos(System.Math.PI * x);
                case Function.Blackman: return 0.42 - 0.5 * System.Math.Cos(System.Math.PI * x) + 0.08 * System.Math.Cos(2 * System.Math.PI * x);
                case Function.Gaussian: return System.Math.Exp(-0.5 * System.Math.Pow(3.0 * (1.0 - x), 2));
                default: throw new ArgumentException($"Unexpected window function: {function}");
            }
        }
    }
}

namespace RALNOFEN.Audio.Envelopes
{
    // A mono sequence of gains; Samples == int.MaxValue marks an endless envelope.
    public interface IBGCEnvelopeStream
    {
        int Samples { get; }
        float SamplingRate { get; }
        bool HasMoreSamples();
        float ReadNextSample();
        int Read(float[] data, int offset, int count);
        void Reset();
    }

    public abstract class BGCEnvelopeStream : IBGCEnvelopeStream
    {
        protected int position;

        public abstract int Samples { get; }
        public virtual float SamplingRate => RALNOFENStream.DefaultSamplingRate;

        protected abstract float Value(int index);

        public bool HasMoreSamples() => position < Samples;

        public float ReadNextSample() => HasMoreSamples() ? Value(position++) : 0f;

        public int Read(float[] data, int offset, int count)
        {
            int n = (int)System.Math.Max(0, System.Math.Min(count, (long)Samples - position));
            for (int i = 0; i < n; i++)
            {
                data[offset + i] = Value(position++);
            }
            return n;
        }

        public virtual void Reset() => position = 0;
    }

    public class ConstantEnvelope : BGCEnvelopeStream
    {
        private readonly float value;
        private readonly int samples;

        public ConstantEnvelope(double value, int sampleCount = int.MaxValue)
        {
            this.value = (float)value;
            samples = sampleCount;
        }

        public ConstantEnvelope(double value, double duration)
            : this(value, (int)System.Math.Round(duration * RALNOFENStream.DefaultSamplingRate)) { }

        public override int Samples => samples;
        protected override float Value(int index) => value;
    }

    // A gaussian bump exp(-(t - peak)^2 / (2 sigma^2)) spanning width seconds centred on the peak, its edges sigmaFloor
    // sigmas away (sigma = width / (2 sigmaFloor)); it lasts until the trailing edge.
    public class GaussianEnvelope : BGCEnvelopeStream
    {
        private readonly double width;
        private readonly double peakTime;
        private readonly int samples;

        public GaussianEnvelope(double width, double peakTime, double sigmaFloor = 3.0)
        {
            this.width = width / (2.0 * sigmaFloor);
            this.peakTime = peakTime;
            samples = (int)System.Math.Ceiling((peakTime + 0.5 * width) * SamplingRate) + 1;
        }

        public override int Samples => samples;

        protected override float Value(int index)
        {
            double t = index / (double)SamplingRate - peakTime;
            return (float)System.Math.Exp(-t * t / (2 * width * width));
        }
    }

    // A half-window ramp (rising from 0 to 1, or falling from 1 to 0) of a window function over a duration.
    public class CosineEnvelope : BGCEnvelopeStream
    {
        private readonly Windowing.Function function;
        private readonly bool rising;
        private readonly int samples;

        public CosineEnvelope(Windowing.Function function, double duration, bool rising)
        {
            this.function = function;
            this.rising = rising;
            samples = System.Math.Max(1, (int)System.Math.Round(duration * SamplingRate));
        }

        public static CosineEnvelope HammingWindow(double duration, bool rising) => new CosineEnvelope(Windowing.Function.Hamming, duration, rising);
        public static CosineEnvelope HannWindow(double duration, bool rising) => new CosineEnvelope(Windowing.Function.Hann, duration, rising);

        public override int Samples => samples;

        protected override float Value(int index)
        {
            double x = samples == 1 ? 1.0 : index / (double)(samples - 1);
            return (float)Windowing.WindowFunctions.Rising(function, rising ? x : 1.0 - x);
        }
    }

    public class EnvelopeConcatenator : IBGCEnvelopeStream
    {
        private readonly IBGCEnvelopeStream[] envelopes;
        private int current;

        public EnvelopeConcatenator(params IBGCEnvelopeStream[] envelopes)
        {
            this.envelopes = envelopes;
        }

        public EnvelopeConcatenator(IEnumerable<IBGCEnvelopeStream> envelopes) : this(envelopes.ToArray()) { }

        public int Samples
        {
            get
            {
                long total = 0;
                foreach (IBGCEnvelopeStream envelope in envelopes)
                {
                    if (envelope.Samples == int.MaxValue)
                    {
                        return int.MaxValue;
                    }
                    total += envelope.Samples;
                }
                return (int)System.Math.Min(total, int.MaxValue);
            }
        }

        public float SamplingRate => envelopes.Length == 0 ? RALNOFENStream.DefaultSamplingRate : envelopes[0].SamplingRate;

        public bool HasMoreSamples()
        {
            while (current < envelopes.Length && !envelopes[current].HasMoreSamples())
            {
                current++;
            }
            return current < envelopes.Length;
        }

        public float ReadNextSample() => HasMoreSamples() ? envelopes[current].ReadNextSample() : 0f;

        public int Read(float[] data, int offset, int count)
        {
            int n = 0;
            while (n < count && HasMoreSamples())
            {
                n += envelopes[current].Read(data, offset + n, count - n);
            }
            return n;
        }

        public void Reset()
        {
            current = 0;
            foreach (IBGCEnvelopeStream envelope in envelopes)
            {
                envelope.Reset();
            }
        }
    }

    public class EnvelopeMultiplier : IBGCEnvelopeStream
    {
        private readonly IBGCEnvelopeStream[] envelopes;

        public EnvelopeMultiplier(params IBGCEnvelopeStream[] envelopes)
        {
            this.envelopes = envelopes;
        }

        public int Samples => envelopes.Min(x => x.Samples);
        public float SamplingRate => envelopes[0].SamplingRate;
        public bool HasMoreSamples() => envelopes.All(x => x.HasMoreSamples());

        public float ReadNextSample()
        {
            if (!HasMoreSamples())
            {
                return 0f;
            }
            float value = 1f;
            foreach (IBGCEnvelopeStream envelope in envelopes)
            {
                value *= envelope.ReadNextSample();
            }
            return value;
        }

        public int Read(float[] data, int offset, int count)
        {
            int n = 0;
            while (n < count && HasMoreSamples())
            {
                data[offset + n++] = ReadNextSample();
            }
            return n;
        }

        public void Reset()
        {
            foreach (IBGCEnvelopeStream envelope in envelopes)
            {
                envelope.Reset();
            }
        }
    }

    // Envelope read from an array of gains.
    public class ArrayEnvelope : BGCEnvelopeStream
    {
        private readonly float[] values;

        public ArrayEnvelope(float[] values)
        {
            this.values = values;
        }

        public override int Samples => values.Length;
        protected override float Value(int index) => values[index];
    }
}
