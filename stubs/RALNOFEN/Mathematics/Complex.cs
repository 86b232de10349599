// Working replacement of the RALNOFEN tools library: complex numbers and the FFT.
using System;

namespace RALNOFEN.Mathematics
{
    public struct Complex64
    {
        public double Real;
        public double Imaginary;

        public Complex64(double real, double imaginary)
        {
            Real = real;
            Imaginary = imaginary;
        }

        public double Magnitude => System.Math.Sqrt(Real * Real + Imaginary * Imaginary);
        public double MagnitudeSquared => Real * Real + Imaginary * Imaginary;
        public double Phase => System.Math.Atan2(Imaginary, Real);

        public static Complex64 FromPolarCoordinates(double magnitude, double phase) =>
            new Complex64(magnitude * System.Math.Cos(phase), magnitude * System.Math.Sin(phase));

        public Complex64 Conjugate() => new Complex64(Real, -Imaginary);

        public static Complex64 operator +(Complex64 a, Complex64 b) => new Complex64(a.Real + b.Real, a.Imaginary + b.Imaginary);
        public static Complex64 operator -(Complex64 a, Complex64 b) => new Complex64(a.Real - b.Real, a.Imaginary - b.Imaginary);
        public static Complex64 operator -(Complex64 a) => new Complex64(-a.Real, -a.Imaginary);
        public static Complex64 operator *(Complex64 a, Complex64 b) =>
            new Complex64(a.Real * b.Real - a.Imaginary * b.Imaginary, a.Real * b.Imaginary + a.Imaginary * b.Real);
        public static Complex64 operator *(Complex64 a, double b) => new Complex64(a.Real * b, a.Imaginary * b);
        public static Complex64 operator *(double b, Complex64 a) => new Complex64(a.Real * b, a.Imaginary * b);
        public static Complex64 operator /(Complex64 a, double b) => new Complex64(a.Real / b, a.Imaginary / b);
        public static implicit operator Complex64(double value) => new Complex64(value, 0);

        public override string ToString() => $"({Real}, {Imaginary})";
    }

    public static class Fourier
    {
        // In-place radix-2 FFT; the length must be a power of two. Inverse includes the 1/N scaling.
        public static void Forward(Complex64[] data) => Transform(data, false);

        public static void Inverse(Complex64[] data)
        {
            Transform(data, true);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = data[i] / data.Length;
            }
        }

        private static void Transform(Complex64[] data, bool inverse)
        {
            int n = data.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j ^= bit;
                if (i < j)
                {
                    (data[i], data[j]) = (data[j], data[i]);
                }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double angle = 2 * System.Math.PI / len * (inverse ? 1 : -1);
                Complex64 wlen = Complex64.FromPolarCoordinates(1, angle);
                for (int i = 0; i < n; i += len)
                {
                    Complex64 w = 1.0;
                    for (int k = 0; k < len / 2; k++)
                    {
                        Complex64 u = data[i + k];
                        Complex64 v = data[i + k + len / 2] * w;
                        data[i + k] = u + v;
                        data[i + k + len / 2] = u - v;
                        w = w * wlen;
                    }
                }
            }
        }
    }
}
