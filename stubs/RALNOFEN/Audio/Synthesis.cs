// Working replacement of the RALNOFEN tools library: tone and noise synthesis.
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Mathematics;

namespace RALNOFEN.Audio
{
    // One sinusoidal component: Re(amplitude * e^(i 2 pi frequency t)).
    public struct ComplexCarrierTone
    {
        public readonly double frequency;
        public readonly Complex64 amplitude;

        public ComplexCarrierTone(double frequency, Complex64 amplitude)
        {
            this.frequency = frequency;
            this.amplitude = amplitude;
        }

        public ComplexCarrierTone(double frequency) : this(frequency, new Complex64(1.0, 0.0)) { }

        public ComplexCarrierTone(double frequency, double amplitude) : this(frequency, new Complex64(amplitude, 0.0)) { }

        public ComplexCarrierTone(double amplitude, double spectralPhase, double frequency)
            : this(frequency, Complex64.FromPolarCoordinates(amplitude, spectralPhase)) { }

        public double Frequency => frequency;
        public Complex64 Amplitude => amplitude;
        public double SpectralPhase => amplitude.Phase;

        public ComplexCarrierTone WithNewPhase(double phase) =>
            new ComplexCarrierTone(frequency, Complex64.FromPolarCoordinates(amplitude.Magnitude, phase));

        public ComplexCarrierTone WithNewAmplitude(double magnitude) =>
            new ComplexCarrierTone(frequency, Complex64.FromPolarCoordinates(magnitude, amplitude.Phase));

        // The same tone delayed by time seconds.
        public ComplexCarrierTone TimeShift(double time) =>
            new ComplexCarrierTone(frequency, amplitude * Complex64.FromPolarCoordinates(1.0, -2.0 * System.Math.PI * frequency * time));

        public double Value(double time) => amplitude.RealRotation(2.0 * System.Math.PI * frequency * time);
    }

    // An endless sine tone.
    public class SineWave : RALNOFENStream
    {
        private readonly ComplexCarrierTone tone;
        private readonly float samplingRate;
        private int position;

        public SineWave(double amplitude, double frequency, double phase = 0.0, float samplingRate = DefaultSamplingRate)
            : this(new ComplexCarrierTone(frequency, Complex64.FromPolarCoordinates(amplitude, phase)), samplingRate) { }

        public SineWave(ComplexCarrierTone tone, float samplingRate = DefaultSamplingRate)
        {
            this.tone = tone;
            this.samplingRate = samplingRate;
        }

        public override int Channels => 1;
        public override int ChannelSamples => int.MaxValue;
        public override int TotalSamples => int.MaxValue;
        public override float SamplingRate => samplingRate;

        public override int Read(float[] data, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                data[offset + i] = (float)tone.Value(position++ / (double)samplingRate);
            }
            return count;
        }

        public override void Seek(int position) => this.position = position;
        public override void Reset() => position = 0;
        public override IEnumerable<double> GetChannelRMS() => new[] { tone.amplitude.Magnitude / System.Math.Sqrt(2.0) };
    }

    // Endless gaussian white noise of the given RMS.
    public class ContinuousWhiteNoiseStream : RALNOFENStream
    {
        private readonly double rms;
        private readonly int seed;
        private Random randomizer;

        public ContinuousWhiteNoiseStream(double rms = 1.0, Random randomizer = null)
        {
            this.rms = rms;
            seed = randomizer?.Next() ?? CustomRandom.Next();
            Reset();
        }

        public override int Channels => 1;
        public override int ChannelSamples => int.MaxValue;
        public override int TotalSamples => int.MaxValue;

        public override int Read(float[] data, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                data[offset + i] = (float)(rms * randomizer.NextGaussian());
            }
            return count;
        }

        public override void Seek(int position)
        {
            randomizer = new Random(seed);
            for (int i = 0; i < position; i++)
            {
                randomizer.NextGaussian();
            }
        }

        public override void Reset() => randomizer = new Random(seed);
        public override IEnumerable<double> GetChannelRMS() => new[] { rms };
    }

    public static class ToneSynthesis
    {
        // Sums tones into a mono sample array.
        public static float[] Render(IEnumerable<ComplexCarrierTone> tones, int channelSamples, float samplingRate)
        {
            float[] samples = new float[channelSamples];
            foreach (ComplexCarrierTone tone in tones)
            {
                double step = 2.0 * System.Math.PI * tone.frequency / samplingRate;
                double cos = System.Math.Cos(step);
                double sin = System.Math.Sin(step);
                double re = tone.amplitude.Real;
                double im = tone.amplitude.Imaginary;
                for (int i = 0; i < samples.Length; i++)
                {
                    samples[i] += (float)re;
                    double nr = re * cos - im * sin;
                    im = re * sin + im * cos;
                    re = nr;
                }
            }
            return samples;
        }
    }
}

namespace RALNOFEN.Audio.Synthesis
{
    public class ChiSTMAudioClip
    {
        public enum ComponentSpacing
        {
            Linear = 0,
            Logarithmic
        }
    }

    // A finite sum of tones lasting duration seconds, composed in the frequency domain: the tones on the bins of the
    // power-of-two segment that holds it by an inverse FFT of that segment, any others summed sample by sample.
    public class SingleFrequencyDomainToneComposer : SimpleAudioClip
    {
        public SingleFrequencyDomainToneComposer(IEnumerable<ComplexCarrierTone> tones, double duration,
            TransformRMSBehavior rmsBehavior = TransformRMSBehavior.Passthrough, float samplingRate = DefaultSamplingRate)
            : base(Compose(tones, (int)System.Math.Round(duration * samplingRate), samplingRate), 1, samplingRate)
        {
        }

        private static float[] Compose(IEnumerable<ComplexCarrierTone> tones, int channelSamples, float samplingRate)
        {
            int size = GeneralMath.CeilingToPowerOfTwo(System.Math.Max(1, channelSamples));
            Complex64[] segment = null;
            List<ComplexCarrierTone> offBins = new List<ComplexCarrierTone>();
            foreach (ComplexCarrierTone tone in tones)
            {
                double bin = tone.frequency * size / samplingRate;
                if (System.Math.Abs(bin - System.Math.Round(bin)) > 1e-4)
                {
                    offBins.Add(tone);
                    continue;
                }
                segment ??= new Complex64[size];
                int index = (int)(((long)System.Math.Round(bin) % size + size) % size);
                segment[index] += tone.amplitude * size;
            }
            float[] samples = ToneSynthesis.Render(offBins, channelSamples, samplingRate);
            if (segment != null)
            {
                Fourier.Inverse(segment);
                for (int i = 0; i < samples.Length; i++)
                {
                    samples[i] += (float)segment[i].Real;
                }
            }
            return samples;
        }
    }

    public delegate IEnumerable<ComplexCarrierTone> SideBandFunction(double modulationDepth, ComplexCarrierTone carrierTone,
        Dictionary<int, double> sideBandCache, double modulationRate, double spectralPhase);

    // Spectro-temporally modulated ripple: each carrier carries the envelope's side bands at multiples of the temporal
    // rate, side band i turned by i times the carrier's ripple phase, which falls by 2 pi * spectralModulationRate per
    // octave above the lowest carrier from a random start, so that the ripple moves up for a positive rate.
    public class STMAudioClip : SimpleAudioClip
    {
        public STMAudioClip(double duration, IEnumerable<ComplexCarrierTone> carriers, double modulationDepth,
            double spectralModulationRate, double temporalModulationRate, SideBandFunction getSideBands, Random randomizer)
            : base(Compose(duration, carriers, modulationDepth, spectralModulationRate, temporalModulationRate, getSideBands, randomizer), 1)
        {
        }

        private static float[] Compose(double duration, IEnumerable<ComplexCarrierTone> carriers, double modulationDepth,
            double spectralModulationRate, double temporalModulationRate, SideBandFunction getSideBands, Random randomizer)
        {
            ComplexCarrierTone[] tones = carriers.ToArray();
            double lowest = tones.Length == 0 ? 1.0 : tones.Min(x => x.frequency);
            double startPhase = 2.0 * System.Math.PI * randomizer.NextDouble();
            Dictionary<int, double> cache = new Dictionary<int, double>();
            List<ComplexCarrierTone> components = new List<ComplexCarrierTone>();
            foreach (ComplexCarrierTone tone in tones)
            {
                double octaves = System.Math.Log(tone.frequency / lowest, 2.0);
                double ripplePhase = startPhase - 2.0 * System.Math.PI * spectralModulationRate * octaves;
                //Side bands asked for at a unit spacing, so that each one's index is its offset from the carrier
                foreach (ComplexCarrierTone band in getSideBands(modulationDepth, tone, cache, 1.0, 0.0))
                {
                    int sideBand = (int)System.Math.Round(band.frequency - tone.frequency);
                    components.Add(new ComplexCarrierTone(tone.frequency + sideBand * temporalModulationRate,
                        band.amplitude * Complex64.FromPolarCoordinates(1.0, sideBand * ripplePhase)));
                }
            }
            return ToneSynthesis.Render(components, (int)System.Math.Round(duration * DefaultSamplingRate), DefaultSamplingRate);
        }
    }
}

namespace RALNOFEN.Audio
{
    using RALNOFEN.Audio.Windowing;

    // Short feedback sounds: harmonic complex tones and chords at a comfortable level.
    public static class FeedbackSounds
    {
        public const double Level = 65.0;

        public static double Semitones(double baseFrequency, double semitones) => baseFrequency * System.Math.Pow(2.0, semitones / 12.0);

        // Harmonics 1-5 of each fundamental (amplitude 1/n), summed, faded in and out, set to Level.
        public static IBGCStream Chord(double duration, params double[] fundamentals)
        {
            IEnumerable<ComplexCarrierTone> tones = fundamentals.SelectMany(f =>
                Enumerable.Range(1, 5).Select(n => new ComplexCarrierTone(f * n, 1.0 / n)));
            IBGCStream stream = new Synthesis.SingleFrequencyDomainToneComposer(tones, duration);
            return stream.Window(Function.Hann, (int)(0.02 * stream.SamplingRate)).Normalize(Level);
        }
    }

    // A harmonic complex tone whose pitch rises a semitone per step.
    public class HarmonicComplex
    {
        public readonly IBGCStream stream;

        public HarmonicComplex(int step, double duration = 0.15)
        {
            stream = FeedbackSounds.Chord(duration, FeedbackSounds.Semitones(220.0, step));
        }
    }

    // A major triad for a correct response, a low cluster for an error; the root rises with the step.
    public class FeedbackChords
    {
        public readonly IBGCStream stream;

        public FeedbackChords(bool correct, int step, double duration = 0.25)
        {
            double root = FeedbackSounds.Semitones(correct ? 220.0 : 110.0, step);
            stream = correct
                ? FeedbackSounds.Chord(duration, root, FeedbackSounds.Semitones(root, 4), FeedbackSounds.Semitones(root, 7))
                : FeedbackSounds.Chord(duration, root, FeedbackSounds.Semitones(root, 1), FeedbackSounds.Semitones(root, 6));
        }
    }

    // A rising major arpeggio.
    public class Fanfare
    {
        public readonly IBGCStream stream;

        private Fanfare(IBGCStream stream)
        {
            this.stream = stream;
        }

        public static Fanfare LevelCompleteFanfare() =>
            new Fanfare(new StreamConcatenator(new[] { 0, 4, 7, 12 }.Select(s => FeedbackSounds.Chord(s == 12 ? 0.4 : 0.12, FeedbackSounds.Semitones(261.63, s)))));
    }
}
