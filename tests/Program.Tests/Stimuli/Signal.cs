using System;
using System.Linq;
using RALNOFEN.Audio;

namespace Program.Tests.Stimuli
{
    /// <summary>Measures on rendered samples: level through the calibration, the strongest frequency, envelope.</summary>
    public static class Signal
    {
        /// <summary>
        /// The frame count is Length / channels, so a trailing partial frame is dropped.
        /// </summary>
        public static float[] Channel(float[] samples, int channels, int channel) =>
            Enumerable.Range(0, samples.Length / channels).Select(i => samples[i * channels + channel]).ToArray();

        /// <summary>
        /// An empty array gives 0 rather than letting Average throw.
        /// </summary>
        public static double Rms(float[] samples) => samples.Length == 0 ? 0 : Math.Sqrt(samples.Average(x => (double)x * x));

        // The louder channel's level in dB SPL.
        public static double LevelDb(float[] samples, int channels) =>
            Calibration.GetLevelSPL(Enumerable.Range(0, channels).Max(c => Rms(Channel(samples, channels, c))), AudioChannel.Left);

        // Strongest frequency in [lo, hi] by the Goertzel power: found on a coarse grid, then in steps around it.
        public static double PeakFrequency(float[] x, double rate, double lo = 50, double hi = 10000, double step = 1)
        {
            // The grid runs from `from` to `to` inclusive. OrderByDescending is stable, so ties go
            // to the lowest frequency.
            double Best(double from, double to, double by) =>
                Enumerable.Range(0, (int)((to - from) / by) + 1).Select(i => from + i * by).OrderByDescending(f => Power(x, rate, f)).First();
            // With the defaults this checks 498 frequencies 20 Hz apart from 50 Hz.
            double coarse = Best(lo, hi, 20 * step);
            // The fine search covers ±20 Hz around the coarse peak at 1 Hz steps, at most 41
            // points, clamped to [lo, hi].
            return Best(Math.Max(lo, coarse - 20 * step), Math.Min(hi, coarse + 20 * step), step);
        }

        public static double Power(float[] x, double rate, double frequency)
        {
            // w is the frequency in radians per sample. The recurrence coefficient is 2 cos w.
            double w = 2 * Math.PI * frequency / rate, c = 2 * Math.Cos(w), s1 = 0, s2 = 0;
            foreach (float v in x)
            {
                double s = v + c * s1 - s2;
                s2 = s1;
                s1 = s;
            }
            // The power is not normalised by length, so compare it only over the same x.
            return s1 * s1 + s2 * s2 - c * s1 * s2;
        }

        // Smoothed magnitude envelope (mean |x| over window-sample blocks), one value per block.
        public static double[] Envelope(float[] x, int window) =>
            Enumerable.Range(0, (x.Length + window - 1) / window).Select(b => x.Skip(b * window).Take(window).Average(v => Math.Abs((double)v))).ToArray();

        // Rising edges of the envelope through half its peak: the number of separate bursts.
        public static int BurstCount(float[] x, int window)
        {
            double[] envelope = Envelope(x, window);
            // x must be non-empty, or Max throws.
            double threshold = 0.5 * envelope.Max();
            // A first block above the threshold counts as a rising edge.
            return envelope.Where((v, i) => v > threshold && (i == 0 || envelope[i - 1] <= threshold)).Count();
        }

        // The longest run of samples quieter than a thousandth of the peak, in seconds.
        public static double LongestSilence(float[] x, double rate)
        {
            // An all-zero x gives a floor of 0, which no sample is below, so the result is 0.
            float floor = 1e-3f * x.Max(Math.Abs);
            int longest = 0, run = 0;
            foreach (float v in x)
            {
                run = Math.Abs(v) < floor ? run + 1 : 0;
                longest = Math.Max(longest, run);
            }
            return longest / rate;
        }

        // Frequency (in [lo, hi], 0.1 Hz steps) of the strongest oscillation of a series sampled at rate.
        public static double DominantRate(double[] series, double rate, double lo, double hi)
        {
            // The mean is removed so the constant part does not dominate the lowest frequencies.
            double mean = series.Average();
            float[] centred = series.Select(v => (float)(v - mean)).ToArray();
            // From 1 to 30 Hz this checks 291 frequencies.
            return Enumerable.Range(0, (int)((hi - lo) / 0.1) + 1).Select(i => lo + i * 0.1).OrderByDescending(f => Power(centred, rate, f)).First();
        }

        // Frequency over time: the mean inverse period between rising zero crossings (interpolated) starting in each block.
        public static double[] InstantaneousFrequency(float[] x, double rate, int block)
        {
            var rises = Enumerable.Range(1, x.Length - 1).Where(i => x[i - 1] < 0 && x[i] >= 0)
                .Select(i => i - 1 + x[i - 1] / (double)(x[i - 1] - x[i])).ToList();
            // Consecutive rises 44.1 samples apart at 44100 Hz give 1000 Hz.
            var periods = rises.Zip(rises.Skip(1), (a, b) => (start: a, frequency: rate / (b - a))).ToList();
            return Enumerable.Range(0, x.Length / block)
                .Select(k => periods.Where(p => (int)(p.start / block) == k).Select(p => p.frequency).DefaultIfEmpty(double.NaN).Average())
                .Where(f => !double.IsNaN(f)).ToArray();
        }

        // Power over time at one frequency: Hann-windowed frames of 2048 samples (46 ms) every hop samples.
        public static double[] PowerOverTime(float[] x, double rate, double frequency, int hop)
        {
            const int frame = 2048;
            // x must be at least a frame long, or the count is negative and Range throws. A
            // trailing partial hop is dropped.
            return Enumerable.Range(0, (x.Length - frame) / hop).Select(f => Power(
                Enumerable.Range(0, frame).Select(i => (float)(x[f * hop + i] * (0.5 - 0.5 * Math.Cos(2 * Math.PI * i / frame)))).ToArray(),
                rate, frequency)).ToArray();
        }

        // Phase lag (radians) of a series' oscillation at the given frequency: series ~ cos(2 pi f t - lag).
        public static double Lag(double[] series, double rate, double frequency)
        {
            double c = 0, s = 0;
            for (int i = 0; i < series.Length; i++)
            {
                c += series[i] * Math.Cos(2 * Math.PI * frequency * i / rate);
                s += series[i] * Math.Sin(2 * Math.PI * frequency * i / rate);
            }
            // Atan2 gives the lag in (-pi, pi].
            return Math.Atan2(s, c);
        }
    }
}
