// The discrete, logarithmically spaced tones that the multi-burst chords draw from.
using System;
using RALNOFEN.Audio;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    [PropertyChoiceTitle("Logarithmic Tones", "")]
    [IntFieldDisplay("DiscreteToneCount", "Discrete Tone Count", 60, 1, 10000, "tones")]
    [DoubleFieldDisplay("FrequencyLowerBound", "Frequency Lower Bound", 200.0, 1.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("FrequencyUpperBound", "Frequency Upper Bound", 5000.0, 1.0, 100000.0, "Hz")]
    public class ToneComposition : RandomizingStimulusPropertyGroup, IToneComposition
    {
        [DisplayInputField("DiscreteToneCount")]
        public int DiscreteToneCount { get; set; }

        [DisplayInputField("FrequencyLowerBound")]
        public double FrequencyLowerBound { get; set; }

        [DisplayInputField("FrequencyUpperBound")]
        public double FrequencyUpperBound { get; set; }

        /// <summary>
        /// Step between neighbouring tones. For 60 tones over 200 to 5000 Hz it is 25^(1/59), about
        /// 1.056, so index 59 lands on 5000 Hz. A single tone gives ratio 1.
        /// </summary>
        private double Ratio => DiscreteToneCount > 1 ? Math.Pow(FrequencyUpperBound / FrequencyLowerBound, 1.0 / (DiscreteToneCount - 1)) : 1.0;

        public int GetDiscreteToneCount() => DiscreteToneCount;
        public double GetFrequencyLowerBound() => FrequencyLowerBound;
        public double GetFrequencyUpperBound() => FrequencyUpperBound;

        //Each tone has unit amplitude and a random phase
        public ComplexCarrierTone GetTone(int index) =>
            new ComplexCarrierTone(FrequencyLowerBound * Math.Pow(Ratio, index), Complex64.FromPolarCoordinates(1.0, 2.0 * Math.PI * Randomizer.NextDouble()));

        public int GetClosestToneIndex(double frequency)
        {
            // With one tone, or at or below the lower bound, index 0 is returned before any
            // logarithm is taken.
            if (DiscreteToneCount <= 1 || frequency <= FrequencyLowerBound) return 0;
            // Inverts the tone spacing and rounds to the nearest index. With the defaults, 400 Hz
            // gives ln 2 / ln 1.056, about 12.7, which rounds to 13.
            int index = (int)Math.Round(Math.Log(frequency / FrequencyLowerBound) / Math.Log(Ratio));
            // Frequencies above the upper bound clamp to the last tone.
            return Math.Min(DiscreteToneCount - 1, Math.Max(0, index));
        }
    }
}
