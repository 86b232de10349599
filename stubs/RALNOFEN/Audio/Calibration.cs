// Working replacement of the RALNOFEN tools library: calibration of output levels (dB SPL to RMS) and level normalization.
using System;
using System.Linq;
using UnityEngine;

namespace RALNOFEN.Audio
{
    // The calibration reference: a stream of RMS ReferenceRMS plays at the stored dB SPL of each ear
    // (PlayerPrefs keys "Calibration.Left" and "Calibration.Right", DefaultLevel until calibrated).
    // A level L in dB SPL then maps to RMS = ReferenceRMS * 10^((L - stored level) / 20).
    public static class Calibration
    {
        public enum Tone
        {
            OneK = 0,
            Onek,
            Onepointfivek,
            Twok,
            Fourk,
            WhiteNoise,
            Thousand = OneK
        }

        public enum Source
        {
            Default = 0,
            MCLD
        }

        public const double ReferenceRMS = 30.0 / 960.0;
        public const double DefaultLevel = 90.0;
        public const double SafetyLimitLevel = 100.0;

        private const string LeftKey = "Calibration.Left";
        private const string RightKey = "Calibration.Right";
        private const string NeededKey = "Calibration.RecalibrationNeeded";

        public static bool RecalibrationNeeded
        {
            get => PlayerPrefs.GetInt(NeededKey, PlayerPrefs.HasKey(LeftKey) ? 0 : 1) != 0;
            set
            {
                PlayerPrefs.SetInt(NeededKey, value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        public static double GetFrequency(Tone tone)
        {
            switch (tone)
            {
                case Tone.OneK:
                case Tone.Onek: return 1000.0;
                case Tone.Onepointfivek: return 1500.0;
                case Tone.Twok: return 2000.0;
                case Tone.Fourk: return 4000.0;
                default: return 0.0;
            }
        }

        public static string GetToneName(Tone tone)
        {
            switch (tone)
            {
                case Tone.OneK: return "1 kHz";
                case Tone.Onek: return "1 kHz (alt)";
                case Tone.Onepointfivek: return "1.5 kHz";
                case Tone.Twok: return "2 kHz";
                case Tone.Fourk: return "4 kHz";
                case Tone.WhiteNoise: return "White Noise";
                default: return tone.ToString();
            }
        }

        public static double GetLevel(AudioChannel channel) =>
            PlayerPrefs.GetFloat(channel == AudioChannel.Right ? RightKey : LeftKey, (float)DefaultLevel);

        // Current calibrated levels of the reference, to start a calibration run from.
        public static (double, double) InitiateCalibration() => (GetLevel(AudioChannel.Left), GetLevel(AudioChannel.Right));

        // Stores the levels measured for the reference RMS in each ear.
        public static void FinishCalibration(double levelLeft, double levelRight)
        {
            PlayerPrefs.SetFloat(LeftKey, (float)levelLeft);
            PlayerPrefs.SetFloat(RightKey, (float)levelRight);
            PlayerPrefs.SetInt(NeededKey, 0);
            PlayerPrefs.Save();
        }

        public static double GetRMS(double levelSPL, AudioChannel channel, Source source = Source.Default) =>
            ReferenceRMS * System.Math.Pow(10.0, (levelSPL - GetLevel(channel)) / 20.0);

        public static double GetLevelSPL(double rms, AudioChannel channel) =>
            GetLevel(channel) + 20.0 * System.Math.Log10(rms / ReferenceRMS);
    }

    public static class Normalization
    {
        // Factors that bring a signal of RMS 1 to the given levels in each ear.
        public static void GetAmplitudeFactors(double levelLeft, double levelRight, out double leftFactor, out double rightFactor,
            Calibration.Source source = Calibration.Source.Default, bool safetyLimit = true)
        {
            leftFactor = Calibration.GetRMS(Limit(levelLeft, safetyLimit), AudioChannel.Left, source);
            rightFactor = Calibration.GetRMS(Limit(levelRight, safetyLimit), AudioChannel.Right, source);
        }

        public static double Limit(double level, bool safetyLimit) =>
            safetyLimit ? System.Math.Min(level, Calibration.SafetyLimitLevel) : level;

        // Per-channel factors that bring a stream to the given levels. One level for both ears keeps
        // the balance between channels; two levels set each channel on its own.
        public static double[] GetStreamFactors(IBGCStream stream, double levelLeft, double levelRight,
            Calibration.Source source, bool safetyLimit)
        {
            GetAmplitudeFactors(levelLeft, levelRight, out double left, out double right, source, safetyLimit);
            double[] rms = stream.GetChannelRMS().ToArray();
            if (stream.Channels == 1)
            {
                return new[] { rms[0] > 0 ? left / rms[0] : 0.0 };
            }
            double[] factors = new double[stream.Channels];
            double max = rms.Max();
            for (int c = 0; c < factors.Length; c++)
            {
                double target = c == 1 ? right : left;
                double reference = levelLeft == levelRight ? max : rms[c];
                factors[c] = reference > 0 ? target / reference : 0.0;
            }
            return factors;
        }

        // Scales samples in place to an RMS of 1.
        public static void NormalizeRMSMono(float[] samples)
        {
            double sum = 0;
            foreach (float x in samples)
            {
                sum += x * (double)x;
            }
            double rms = samples.Length == 0 ? 0 : System.Math.Sqrt(sum / samples.Length);
            if (rms <= 0)
            {
                return;
            }
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = (float)(samples[i] / rms);
            }
        }
    }
}
