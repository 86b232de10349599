// The carrier distributions (tones for FM) and carrier compositions (tones, harmonic complexes or noise, with a waveform, for clicks).
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using Stimuli.Synthesized;

namespace Stimuli
{
    /// <summary>
    /// Shared builders of carrier tone sets and noise for the distributions and compositions below.
    /// Each scales its output by 1/sqrt(count) or to a fixed RMS, so the overall level does not
    /// grow with the number of components.
    /// </summary>
    public static class CarrierTones
    {
        public static IEnumerable<ComplexCarrierTone> Harmonics(double fundamental, int count)
        {
            // Equal amplitudes of 1/sqrt(count) make the squared amplitudes sum to 1, and Math.Max
            // stops a count of 0 from dividing by zero. Example: fundamental 200 and count 4 give
            // 200, 400, 600 and 800 Hz, each at amplitude 0.5.
            double amplitude = 1.0 / Math.Sqrt(Math.Max(1, count));
            // The sequence is lazy, so each enumeration builds new tone objects. A count of 0
            // yields an empty sequence, and a negative count makes Enumerable.Range throw.
            return Enumerable.Range(1, count).Select(k => new ComplexCarrierTone(k * fundamental, amplitude));
        }

        //Tones spread logarithmically over the band, each of random (Rayleigh) magnitude and phase
        public static IEnumerable<ComplexCarrierTone> RandomBand(double lower, double upper, int count, Random randomizer)
        {
            // A constant ratio between neighbouring tones makes the spacing logarithmic. Example:
            // 500 to 2000 Hz with count 3 gives ratio 2 and tones at 500, 1000 and 2000 Hz; with
            // count 1 the ratio is 1 and the only tone sits at lower.
            double ratio = count > 1 ? Math.Pow(upper / lower, 1.0 / (count - 1)) : 1.0;
            double scale = 1.0 / Math.Sqrt(Math.Max(1, count));
            var tones = new List<ComplexCarrierTone>(count);
            double frequency = lower;
            for (int i = 0; i < count; i++)
            {
                // Each tone takes two draws from the randomizer, magnitude first and then phase. A
                // seeded Random therefore repeats the same band only if the count and the order of
                // calls stay the same.
                tones.Add(new ComplexCarrierTone(frequency, Complex64.FromPolarCoordinates(
                    scale * CustomRandom.RayleighDistribution(randomizer.NextDouble()) / Math.Sqrt(2.0),
                    2.0 * Math.PI * randomizer.NextDouble())));
                // The frequency is multiplied up step by step, so the last tone can land a
                // rounding error away from upper rather than exactly on it.
                frequency *= ratio;
            }
            // A count of 0 returns an empty list; a negative count throws from the List capacity
            // argument.
            return tones;
        }

        //Band-limited gaussian noise (about 1.5 s), made in the frequency domain, of a unit sine's RMS
        public static IBGCStream BandNoise(double lower, double upper, Random randomizer, float samplingRate = RALNOFENStream.DefaultSamplingRate)
        {
            // 65536 samples, a power of two, for the transform; the clip lasts this many samples
            // divided by samplingRate seconds.
            const int length = 1 << 16;
            var spectrum = new Complex64[length];
            // Only positive-frequency bins below Nyquist are filled. Bin 0, the Nyquist bin and
            // the upper half stay zero, so the inverse transform is complex and only its real part
            // is kept below.
            for (int k = 1; k < length / 2; k++)
            {
                // Bin k sits at k·samplingRate/65536 Hz. Example: at 48000 Hz the bins are about
                // 0.732 Hz apart, so a 500 to 4000 Hz band fills bins 683 through 5461.
                double frequency = k * samplingRate / (double)length;
                if (frequency >= lower && frequency <= upper)
                {
                    // Each bin in the band gets a Rayleigh magnitude and a uniform phase, with two
                    // randomizer draws per bin in that order.
                    spectrum[k] = Complex64.FromPolarCoordinates(CustomRandom.RayleighDistribution(randomizer.NextDouble()), 2.0 * Math.PI * randomizer.NextDouble());
                }
            }
            Fourier.Inverse(spectrum);
            var samples = spectrum.Select(x => (float)x.Real).ToArray();
            // The RMS is taken over every sample in double precision. The inverse transform's own
            // scaling has no effect on the result, because the rescale that follows replaces it.
            double rms = Math.Sqrt(samples.Average(x => (double)x * x));
            // If no bin falls in the band, for example when lower is above upper, the RMS is 0 and
            // the silent clip is returned unscaled.
            if (rms > 0.0)
            {
                // Scales the RMS to 1/sqrt(2) ≈ 0.707, the RMS of a unit-amplitude sine.
                float factor = (float)(1.0 / Math.Sqrt(2.0) / rms);
                for (int i = 0; i < samples.Length; i++) samples[i] *= factor;
            }
            // The clip is mono, at samplingRate.
            return new SimpleAudioClip(samples, 1, samplingRate);
        }
    }

    [PropertyChoiceTitle("Fixed Single Tone", "")]
    [DoubleFieldDisplay("Value", "Carrier Frequency", 1000.0, 0.0, 100000.0, "Hz")]
    public class FixedSingleToneCarrierDistribution : SimpleValueStore<double>, ICarrierDistribution
    {
        /// <summary>
        /// Tone tells callers to use GetCarrierTone and ToneCollection points them to
        /// GetCarrierTones; for the single-tone classes, GetCarrierTones just wraps the one tone in
        /// an array.
        /// </summary>
        public CarrierScheme CarrierScheme => CarrierScheme.Tone;
        /// <summary>
        /// Built from the stored frequency alone. Every distribution and composition in this file
        /// ignores the target flag.
        /// </summary>
        public ComplexCarrierTone GetCarrierTone(bool target) => new ComplexCarrierTone(Value);
        public IEnumerable<ComplexCarrierTone> GetCarrierTones(bool target) => new[] { GetCarrierTone(target) };
    }

    [PropertyChoiceTitle("Roving Single Tone", "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Carrier Frequency Lower Bound", 900.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Carrier Frequency Upper Bound", 1111.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Carrier Frequency Central Value", 1000.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Carrier Frequency Roving Radius", 100.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Carrier Frequency Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingSingleToneCarrierDistribution : RandomizingDoubleProperty, ICarrierDistribution
    {
        public CarrierScheme CarrierScheme => CarrierScheme.Tone;
        /// <summary>
        /// DoubleValue is whatever the roving base currently holds; this class adds no randomness
        /// of its own.
        /// </summary>
        public ComplexCarrierTone GetCarrierTone(bool target) => new ComplexCarrierTone(DoubleValue);
        public IEnumerable<ComplexCarrierTone> GetCarrierTones(bool target) => new[] { GetCarrierTone(target) };
    }

    [PropertyChoiceTitle("Fixed Harmonic Complex", "")]
    [DoubleFieldDisplay("Value", "Fundamental Frequency", 200.0, 0.0, 100000.0, "Hz")]
    [IntFieldDisplay("HarmonicCount", "Harmonic Count", 10, 1, 1000, "harmonics")]
    public class FixedHarmonicComplexCarrierDistribution : SimpleValueStore<double>, ICarrierDistribution
    {
        [DisplayInputField("HarmonicCount")]
        public int HarmonicCount { get; set; }

        public CarrierScheme CarrierScheme => CarrierScheme.ToneCollection;
        /// <summary>
        /// For a harmonic complex the first tone is the fundamental, at amplitude
        /// 1/sqrt(HarmonicCount) rather than full scale. A HarmonicCount of 0 gives an empty
        /// sequence and makes First throw.
        /// </summary>
        public ComplexCarrierTone GetCarrierTone(bool target) => GetCarrierTones(target).First();
        public IEnumerable<ComplexCarrierTone> GetCarrierTones(bool target) => CarrierTones.Harmonics(Value, HarmonicCount);
    }

    [PropertyChoiceTitle("Roving Harmonic Complex", "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Fundamental Frequency Lower Bound", 180.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Fundamental Frequency Upper Bound", 222.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Fundamental Frequency Central Value", 200.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Fundamental Frequency Roving Radius", 20.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Fundamental Frequency Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    [IntFieldDisplay("HarmonicCount", "Harmonic Count", 10, 1, 1000, "harmonics")]
    public class RovingHarmonicComplexCarrierDistribution : RandomizingDoubleProperty, ICarrierDistribution
    {
        [DisplayInputField("HarmonicCount")]
        public int HarmonicCount { get; set; }

        public CarrierScheme CarrierScheme => CarrierScheme.ToneCollection;
        public ComplexCarrierTone GetCarrierTone(bool target) => GetCarrierTones(target).First();
        public IEnumerable<ComplexCarrierTone> GetCarrierTones(bool target) => CarrierTones.Harmonics(DoubleValue, HarmonicCount);
    }

    [PropertyChoiceTitle("Tone Band", "")]
    [PropertyChoiceInfo("Tones of equal amplitude and random phase, spread logarithmically over a band.")]
    [DoubleFieldDisplay("LowerBound", "Band Lower Bound", 500.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Band Upper Bound", 2000.0, 0.0, 100000.0, "Hz")]
    [IntFieldDisplay("ComponentCount", "Component Count", 20, 1, 10000, "components")]
    public class BandCarrierDistribution : RandomizingStimulusPropertyGroup, ICarrierDistribution
    {
        [DisplayInputField("LowerBound")]
        public double LowerBound { get; set; }
        [DisplayInputField("UpperBound")]
        public double UpperBound { get; set; }
        [DisplayInputField("ComponentCount")]
        public int ComponentCount { get; set; }

        public CarrierScheme CarrierScheme => CarrierScheme.ToneCollection;
        /// <summary>
        /// Each call draws fresh phases for every component but keeps only the lowest tone, at
        /// LowerBound.
        /// </summary>
        public ComplexCarrierTone GetCarrierTone(bool target) => GetCarrierTones(target).First();

        public IEnumerable<ComplexCarrierTone> GetCarrierTones(bool target)
        {
            // Uses the same spacing as RandomBand, but each frequency is computed directly as
            // LowerBound·ratio^i, so the top tone matches UpperBound up to pow rounding. Example:
            // 500 to 2000 Hz with 20 components gives ratio 4^(1/19) ≈ 1.0757.
            double ratio = ComponentCount > 1 ? Math.Pow(UpperBound / LowerBound, 1.0 / (ComponentCount - 1)) : 1.0;
            double amplitude = 1.0 / Math.Sqrt(Math.Max(1, ComponentCount));
            // Every amplitude is 1/sqrt(ComponentCount); only the phases are random, one
            // Randomizer draw per tone. ToList fixes the phases for this call, so enumerating the
            // result twice gives the same tones, while each new call draws new phases.
            return Enumerable.Range(0, ComponentCount).Select(i => new ComplexCarrierTone(LowerBound * Math.Pow(ratio, i),
                Complex64.FromPolarCoordinates(amplitude, 2.0 * Math.PI * Randomizer.NextDouble()))).ToList();
        }
    }

    [PropertyChoiceTitle("Noise", "")]
    [PropertyChoiceInfo("Many tones of random amplitude and phase over a band, approximating band-limited noise.")]
    [DoubleFieldDisplay("LowerBound", "Band Lower Bound", 500.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Band Upper Bound", 2000.0, 0.0, 100000.0, "Hz")]
    [IntFieldDisplay("ComponentCount", "Component Count", 200, 1, 10000, "components")]
    public class NoiseCarrierDistribution : RandomizingStimulusPropertyGroup, ICarrierDistribution
    {
        [DisplayInputField("LowerBound")]
        public double LowerBound { get; set; }
        [DisplayInputField("UpperBound")]
        public double UpperBound { get; set; }
        [DisplayInputField("ComponentCount")]
        public int ComponentCount { get; set; }

        public CarrierScheme CarrierScheme => CarrierScheme.ToneCollection;
        public ComplexCarrierTone GetCarrierTone(bool target) => GetCarrierTones(target).First();
        /// <summary>
        /// Each call draws a new set of magnitudes and phases from Randomizer, so two calls give
        /// different bands.
        /// </summary>
        public IEnumerable<ComplexCarrierTone> GetCarrierTones(bool target) => CarrierTones.RandomBand(LowerBound, UpperBound, ComponentCount, Randomizer);
    }

    [PropertyChoiceTitle("Fixed Single Tone", "")]
    [DoubleFieldDisplay("Value", "Carrier Frequency", 1000.0, 0.0, 100000.0, "Hz")]
    public class FixedSingleToneCarrierComposition : SimpleValueStore<double>, ICarrierComposition
    {
        /// <summary>
        /// Shapes the carrier tones into a stream. It must be set before GetCarrierStream, which
        /// calls it without a check.
        /// </summary>
        [AppendSelection(typeof(SineWaveform), typeof(SquareWaveform), typeof(TriangleWaveform))]
        public IWaveform Waveform { get; set; }

        public CarrierScheme CarrierScheme => CarrierScheme.Tone;
        public ComplexCarrierTone GetCarrierTone(bool target) => new ComplexCarrierTone(Value);
        public IEnumerable<ComplexCarrierTone> GetCarrierTones(bool target) => new[] { GetCarrierTone(target) };
        /// <summary>
        /// Passes the single tone, whereas the harmonic compositions pass the whole tone list to
        /// the other GetStream overload.
        /// </summary>
        public IBGCStream GetCarrierStream(bool target) => Waveform.GetStream(GetCarrierTone(target));
        public IWaveform GetWaveform() => Waveform;
    }

    [PropertyChoiceTitle("Roving Single Tone", "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Carrier Frequency Lower Bound", 900.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Carrier Frequency Upper Bound", 1111.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Carrier Frequency Central Value", 1000.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Carrier Frequency Roving Radius", 100.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Carrier Frequency Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingSingleToneCarrierComposition : RandomizingDoubleProperty, ICarrierComposition
    {
        [AppendSelection(typeof(SineWaveform), typeof(SquareWaveform), typeof(TriangleWaveform))]
        public IWaveform Waveform { get; set; }

        public CarrierScheme CarrierScheme => CarrierScheme.Tone;
        public ComplexCarrierTone GetCarrierTone(bool target) => new ComplexCarrierTone(DoubleValue);
        public IEnumerable<ComplexCarrierTone> GetCarrierTones(bool target) => new[] { GetCarrierTone(target) };
        public IBGCStream GetCarrierStream(bool target) => Waveform.GetStream(GetCarrierTone(target));
        public IWaveform GetWaveform() => Waveform;
    }

    [PropertyChoiceTitle("Fixed Harmonic Complex", "")]
    [DoubleFieldDisplay("Value", "Fundamental Frequency", 200.0, 0.0, 100000.0, "Hz")]
    [IntFieldDisplay("HarmonicCount", "Harmonic Count", 10, 1, 1000, "harmonics")]
    public class FixedHarmonicComplexCarrierComposition : SimpleValueStore<double>, ICarrierComposition
    {
        [DisplayInputField("HarmonicCount")]
        public int HarmonicCount { get; set; }

        [AppendSelection(typeof(SineWaveform), typeof(SquareWaveform), typeof(TriangleWaveform))]
        public IWaveform Waveform { get; set; }

        public CarrierScheme CarrierScheme => CarrierScheme.ToneCollection;
        public ComplexCarrierTone GetCarrierTone(bool target) => GetCarrierTones(target).First();
        public IEnumerable<ComplexCarrierTone> GetCarrierTones(bool target) => CarrierTones.Harmonics(Value, HarmonicCount);
        public IBGCStream GetCarrierStream(bool target) => Waveform.GetStream(GetCarrierTones(target));
        public IWaveform GetWaveform() => Waveform;
    }

    [PropertyChoiceTitle("Roving Harmonic Complex", "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Fundamental Frequency Lower Bound", 180.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Fundamental Frequency Upper Bound", 222.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Fundamental Frequency Central Value", 200.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Fundamental Frequency Roving Radius", 20.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Fundamental Frequency Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    [IntFieldDisplay("HarmonicCount", "Harmonic Count", 10, 1, 1000, "harmonics")]
    public class RovingHarmonicComplexCarrierComposition : RandomizingDoubleProperty, ICarrierComposition
    {
        [DisplayInputField("HarmonicCount")]
        public int HarmonicCount { get; set; }

        [AppendSelection(typeof(SineWaveform), typeof(SquareWaveform), typeof(TriangleWaveform))]
        public IWaveform Waveform { get; set; }

        public CarrierScheme CarrierScheme => CarrierScheme.ToneCollection;
        public ComplexCarrierTone GetCarrierTone(bool target) => GetCarrierTones(target).First();
        public IEnumerable<ComplexCarrierTone> GetCarrierTones(bool target) => CarrierTones.Harmonics(DoubleValue, HarmonicCount);
        public IBGCStream GetCarrierStream(bool target) => Waveform.GetStream(GetCarrierTones(target));
        public IWaveform GetWaveform() => Waveform;
    }

    [PropertyChoiceTitle("Band Noise", "")]
    [DoubleFieldDisplay("LowerBound", "Band Lower Bound", 500.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Band Upper Bound", 4000.0, 0.0, 100000.0, "Hz")]
    public class NoiseCarrierComposition : RandomizingStimulusPropertyGroup, ICarrierComposition
    {
        [DisplayInputField("LowerBound")]
        public double LowerBound { get; set; }
        [DisplayInputField("UpperBound")]
        public double UpperBound { get; set; }

        /// <summary>
        /// With the Stream scheme only GetCarrierStream and GetWaveform work, so callers must check
        /// CarrierScheme before asking for tones.
        /// </summary>
        public CarrierScheme CarrierScheme => CarrierScheme.Stream;
        public ComplexCarrierTone GetCarrierTone(bool target) => throw new NotSupportedException("A noise carrier has no single tone.");
        public IEnumerable<ComplexCarrierTone> GetCarrierTones(bool target) => throw new NotSupportedException("A noise carrier has no tones.");
        /// <summary>
        /// Builds a fresh 65536-sample clip at the default sampling rate on each call, drawing two
        /// Randomizer values per bin inside the band.
        /// </summary>
        public IBGCStream GetCarrierStream(bool target) => CarrierTones.BandNoise(LowerBound, UpperBound, Randomizer);
        /// <summary>
        /// Noise has no waveform, so callers of GetWaveform must handle null.
        /// </summary>
        public IWaveform GetWaveform() => null;
    }

    [PropertyChoiceTitle("White Noise", "")]
    public class WhiteNoiseCarrierComposition : RandomizingStimulusPropertyGroup, ICarrierComposition
    {
        public CarrierScheme CarrierScheme => CarrierScheme.Stream;
        public ComplexCarrierTone GetCarrierTone(bool target) => throw new NotSupportedException("A noise carrier has no single tone.");
        public IEnumerable<ComplexCarrierTone> GetCarrierTones(bool target) => throw new NotSupportedException("A noise carrier has no tones.");
        /// <summary>
        /// Seeds a separate Random from one Randomizer draw, so the stream's own draws never
        /// advance the shared Randomizer. The 1/sqrt(2) argument is the same figure BandNoise
        /// normalizes its RMS to.
        /// </summary>
        public IBGCStream GetCarrierStream(bool target) => new ContinuousWhiteNoiseStream(1.0 / Math.Sqrt(2.0), new Random(Randomizer.Next()));
        public IWaveform GetWaveform() => null;
    }
}
