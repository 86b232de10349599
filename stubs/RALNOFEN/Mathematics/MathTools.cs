// Working replacement of the RALNOFEN tools library: random numbers, general math, running statistics, Bessel functions, FIR design.
using System;
using System.Collections.Generic;

namespace RALNOFEN.Mathematics
{
    // A shared, thread-safe source of random numbers and seeds.
    public static class CustomRandom
    {
        private static readonly Random shared = new Random();

        public static int Next()
        {
            lock (shared)
            {
                return shared.Next();
            }
        }

        public static int Next(int maxValue)
        {
            lock (shared)
            {
                return shared.Next(maxValue);
            }
        }

        public static int Next(int minValue, int maxValue)
        {
            lock (shared)
            {
                return shared.Next(minValue, maxValue);
            }
        }

        public static double NextDouble()
        {
            lock (shared)
            {
                return shared.NextDouble();
            }
        }

        // Rayleigh-distributed value (scale 1) from a uniform value in [0, 1).
        public static double RayleighDistribution(double uniform) => System.Math.Sqrt(-2.0 * System.Math.Log(1.0 - uniform));

        // Standard normal value (Box-Muller).
        public static double NextGaussian(this Random randomizer)
        {
            double u1 = 1.0 - randomizer.NextDouble();
            double u2 = randomizer.NextDouble();
            return System.Math.Sqrt(-2.0 * System.Math.Log(u1)) * System.Math.Cos(2.0 * System.Math.PI * u2);
        }

        public static double NextGaussian(this Random randomizer, double mean, double standardDeviation) =>
            mean + standardDeviation * randomizer.NextGaussian();
    }

    public static class GeneralMath
    {
        public static double Clamp(double value, double min, double max) => value < min ? min : (value > max ? max : value);
        public static float Clamp(float value, float min, float max) => value < min ? min : (value > max ? max : value);
        public static int Clamp(int value, int min, int max) => value < min ? min : (value > max ? max : value);

        public static double Lerp(double a, double b, double t) => a + (b - a) * t;
        public static float Lerp(float a, float b, float t) => a + (b - a) * t;

        // Smooth (cubic Hermite) step from a to b as t goes from 0 to 1.
        public static double SmoothStep(double a, double b, double t)
        {
            t = Clamp(t, 0.0, 1.0);
            return a + (b - a) * t * t * (3.0 - 2.0 * t);
        }

        public static float SmoothStep(float a, float b, float t) => (float)SmoothStep((double)a, b, t);

        public static int CeilingToPowerOfTwo(this int value)
        {
            int result = 1;
            while (result < value)
            {
                result <<= 1;
            }
            return result;
        }
    }

    // Running count, mean, variance, minimum and maximum.
    public class StatsAccumulator
    {
        private double sum;
        private double sumSquares;

        public int Count { get; private set; }
        public double Min { get; private set; } = double.NaN;
        public double Max { get; private set; } = double.NaN;
        // Nothing appended yet: a mean of 0 (the program logs the means of empty accumulators as JSON numbers).
        public double Mean => Count == 0 ? 0.0 : sum / Count;
        public double Variance => Count < 2 ? 0.0 : System.Math.Max(0.0, (sumSquares - sum * sum / Count) / (Count - 1));
        public double StdDev => System.Math.Sqrt(Variance);

        public void Append(double value)
        {
            sum += value;
            sumSquares += value * value;
            Min = Count == 0 ? value : System.Math.Min(Min, value);
            Max = Count == 0 ? value : System.Math.Max(Max, value);
            Count++;
        }

        public void Clear()
        {
            sum = sumSquares = 0;
            Count = 0;
            Min = Max = double.NaN;
        }
    }

    // Running weighted mean and standard deviation.
    public class WeightedStatsAccumulator
    {
        private double weightedSum;
        private double weightedSquares;

        public int Count { get; private set; }
        public double Weight { get; private set; }
        public double Min { get; private set; } = double.NaN;
        public double Max { get; private set; } = double.NaN;
        public double Mean => Weight == 0 ? 0.0 : weightedSum / Weight;
        public double Variance => Weight == 0 ? 0.0 : System.Math.Max(0.0, weightedSquares / Weight - Mean * Mean);
        public double StdDev => System.Math.Sqrt(Variance);

        public void Append(double value, double weight)
        {
            weightedSum += value * weight;
            weightedSquares += value * value * weight;
            Weight += weight;
            Min = Count == 0 ? value : System.Math.Min(Min, value);
            Max = Count == 0 ? value : System.Math.Max(Max, value);
            Count++;
        }
    }

    public static class Bessel
    {
        // Remembers values of In(x) already computed.
        public class DoubleBesselCache
        {
            private readonly Dictionary<(int, double), double> values = new Dictionary<(int, double), double>();

            public bool TryGet(int n, double x, out double value) => values.TryGetValue((n, x), out value);
            public void Set(int n, double x, double value) => values[(n, x)] = value;
        }

        // Modified Bessel function of the first kind In(x), from its power series.
        public static double Bessi(int n, double x, DoubleBesselCache cache = null)
        {
            n = System.Math.Abs(n);
            if (cache != null && cache.TryGet(n, x, out double cached))
            {
                return cached;
            }
            double half = x / 2.0;
            double term = 1.0;
            for (int k = 1; k <= n; k++)
            {
                term *= half / k;
            }
            double sum = term;
            for (int k = 1; k < 500; k++)
            {
                term *= half * half / (k * (double)(k + n));
                sum += term;
                if (System.Math.Abs(term) < 1e-16 * System.Math.Abs(sum))
                {
                    break;
                }
            }
            cache?.Set(n, x, sum);
            return sum;
        }

        // Bessel function of the first kind Jn(x), from its power series.
        public static double Bessj(int n, double x)
        {
            int sign = n < 0 && n % 2 != 0 ? -1 : 1;
            n = System.Math.Abs(n);
            double half = x / 2.0;
            double term = 1.0;
            for (int k = 1; k <= n; k++)
            {
                term *= half / k;
            }
            double sum = term;
            for (int k = 1; k < 500; k++)
            {
                term *= -half * half / (k * (double)(k + n));
                sum += term;
                if (System.Math.Abs(term) < 1e-16 * System.Math.Max(1.0, System.Math.Abs(sum)))
                {
                    break;
                }
            }
            return sign * sum;
        }
    }
}

namespace RALNOFEN.Mathematics.FIRFilters
{
    public static class FIRButterworth
    {
        // Windowed-sinc (Hamming) band-pass FIR of order+1 taps between two cut-offs in Hz.
        public static double[] BandpassCoefficients(int order, double lowerCutoff, double upperCutoff, double samplingRate)
        {
            int taps = order + 1;
            double[] coefficients = new double[taps];
            double f1 = lowerCutoff / samplingRate;
            double f2 = upperCutoff / samplingRate;
            double middle = (taps - 1) / 2.0;
            for (int i = 0; i < taps; i++)
            {
                double m = i - middle;
                double ideal = m == 0
                    ? 2.0 * (f2 - f1)
                    : (System.Math.Sin(2.0 * System.Math.PI * f2 * m) - System.Math.Sin(2.0 * System.Math.PI * f1 * m)) / (System.Math.PI * m);
                double window = taps == 1 ? 1.0 : 0.54 - 0.46 * System.Math.Cos(2.0 * System.Math.PI * i / (taps - 1));
                coefficients[i] = ideal * window;
            }
            return coefficients;
        }
    }
}
