// Working replacement of the RALNOFEN tools library: audiometric calibration (dB HL per frequency and ear) and its player.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace RALNOFEN.Audio.Audiometry
{
    // Reference equivalent threshold sound pressure levels (dB SPL at 0 dB HL) by frequency.
    public class RETSPL
    {
        public string Transducer { get; }
        public SortedDictionary<double, double> Levels { get; }

        public RETSPL(string transducer, IDictionary<double, double> levels)
        {
            Transducer = transducer;
            Levels = new SortedDictionary<double, double>(levels);
        }

        // Interpolated linearly in log frequency between the table's points.
        public double GetLevel(double frequency)
        {
            KeyValuePair<double, double>[] points = Levels.ToArray();
            if (frequency <= points[0].Key)
            {
                return points[0].Value;
            }
            for (int i = 1; i < points.Length; i++)
            {
                if (frequency <= points[i].Key)
                {
                    double t = Math.Log(frequency / points[i - 1].Key) / Math.Log(points[i].Key / points[i - 1].Key);
                    return points[i - 1].Value + t * (points[i].Value - points[i - 1].Value);
                }
            }
            return points[points.Length - 1].Value;
        }
    }

    public static class RETSPLManager
    {
        // Supra-aural earphone values in the style of ANSI S3.6; the same table serves every transducer name.
        private static readonly Dictionary<double, double> supraAural = new Dictionary<double, double>
        {
            { 125, 45.0 }, { 250, 25.5 }, { 500, 11.5 }, { 750, 8.0 }, { 1000, 7.0 }, { 1500, 6.5 },
            { 2000, 9.0 }, { 3000, 10.0 }, { 4000, 9.5 }, { 6000, 15.5 }, { 8000, 13.0 }
        };

        public static RETSPL GetRETSPL(string transducer) => new RETSPL(transducer, supraAural);
    }

    // RMS values found to give a level in dB HL, per set (tones, narrow bands, wide band), frequency and ear.
    // A run starts with InitiateCalibration, collects values with PushCalibrationValue and stores them with
    // PushCalibrationResults in "audiometric-calibration.csv" under Application.persistentDataPath.
    public static class AudiometricCalibration
    {
        public enum CalibrationSet
        {
            Tones = 0,
            Narrowbands,
            WideBand,
            MAX
        }

        private struct Point
        {
            public CalibrationSet set;
            public AudioChannel channel;
            public double frequency;
            public double levelHL;
            public double rms;
        }

        private static RETSPL retspl = RETSPLManager.GetRETSPL("default");
        private static List<Point> stored;
        private static readonly List<Point> pending = new List<Point>();

        private static string FilePath => Path.Combine(Application.persistentDataPath, "audiometric-calibration.csv");

        public static void InitiateCalibration(RETSPL reference)
        {
            retspl = reference ?? retspl;
            pending.Clear();
        }

        public static double GetLevelSPL(double frequency, double levelHL) => levelHL + retspl.GetLevel(frequency);

        // The RMS expected to give levelHL: from the nearest calibrated point (pending first), else from the basic calibration.
        public static double EstimateRMS(CalibrationSet set, AudioChannel channel, double frequency, double levelHL)
        {
            Point[] candidates = pending.Concat(Stored()).Where(p => p.set == set && p.channel == channel).ToArray();
            if (candidates.Length > 0)
            {
                Point nearest = candidates.OrderBy(p => Math.Abs(Math.Log(p.frequency / frequency))).ThenBy(p => Math.Abs(p.levelHL - levelHL)).First();
                return nearest.rms * Math.Pow(10.0, (levelHL - nearest.levelHL) / 20.0);
            }
            return Calibration.GetRMS(GetLevelSPL(frequency, levelHL), channel);
        }

        public static void PushCalibrationValue(double levelHL, CalibrationSet set, double frequency, AudioChannel channel, double rms)
        {
            pending.RemoveAll(p => p.set == set && p.channel == channel && p.frequency == frequency && p.levelHL == levelHL);
            pending.Add(new Point { set = set, channel = channel, frequency = frequency, levelHL = levelHL, rms = rms });
        }

        public static void PushCalibrationResults()
        {
            List<Point> points = Stored();
            foreach (Point p in pending)
            {
                points.RemoveAll(q => q.set == p.set && q.channel == p.channel && q.frequency == p.frequency && q.levelHL == p.levelHL);
                points.Add(p);
            }
            pending.Clear();
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, points.Select(p => string.Join(",", p.set, p.channel,
                p.frequency.ToString(CultureInfo.InvariantCulture), p.levelHL.ToString(CultureInfo.InvariantCulture),
                p.rms.ToString("R", CultureInfo.InvariantCulture))));
        }

        private static List<Point> Stored()
        {
            if (stored != null)
            {
                return stored;
            }
            stored = new List<Point>();
            if (File.Exists(FilePath))
            {
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    string[] parts = line.Split(',');
                    if (parts.Length == 5 && Enum.TryParse(parts[0], out CalibrationSet set) && Enum.TryParse(parts[1], out AudioChannel channel))
                    {
                        stored.Add(new Point
                        {
                            set = set,
                            channel = channel,
                            frequency = double.Parse(parts[2], CultureInfo.InvariantCulture),
                            levelHL = double.Parse(parts[3], CultureInfo.InvariantCulture),
                            rms = double.Parse(parts[4], CultureInfo.InvariantCulture)
                        });
                    }
                }
            }
            return stored;
        }
    }

    // The clip player used with a calibration pod; with no pod attached it plays like any clip player.
    public class PodAwareClipPlayer : RALNOFENClipPlayer
    {
    }
}
