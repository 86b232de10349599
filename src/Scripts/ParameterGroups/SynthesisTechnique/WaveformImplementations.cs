// The sine, square and triangle waveforms that render carrier tones as endless streams.
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    [PropertyChoiceTitle("Sine", "", ChoiceRenderingModifier.None)]
    public class SineWaveform : StimulusPropertyGroup, IWaveform
    {
        /// <summary>
        /// Builds one SineWave per component and sums them with StreamAdder. Amplitudes are not
        /// rescaled here, so the caller has to keep the sum in range; for example,
        /// WaveformCompositionRenderer gives each of n tones 1/sqrt(n).
        /// </summary>
        IBGCStream IWaveform.GetStream(IEnumerable<ComplexCarrierTone> components) =>
            new StreamAdder(components.Select(x => (IBGCStream)new SineWave(x)));

        IBGCStream IWaveform.GetStream(ComplexCarrierTone component) => new SineWave(component);
    }

    [PropertyChoiceTitle("Square", "", ChoiceRenderingModifier.None)]
    public class SquareWaveform : StimulusPropertyGroup, IWaveform
    {
        /// <summary>
        /// Gives +1 where the cosine is non-negative and -1 elsewhere, so the square is in phase
        /// with a cosine of the same angle. A ±1 wave has an RMS of 1, which is why 1.0 is passed
        /// as the RMS factor.
        /// </summary>
        private static double Shape(double angle) => Math.Cos(angle) >= 0.0 ? 1.0 : -1.0;

        IBGCStream IWaveform.GetStream(IEnumerable<ComplexCarrierTone> components) =>
            new StreamAdder(components.Select(x => (IBGCStream)new PeriodicWaveStream(x, Shape, 1.0)));

        IBGCStream IWaveform.GetStream(ComplexCarrierTone component) => new PeriodicWaveStream(component, Shape, 1.0);
    }

    [PropertyChoiceTitle("Triangle", "", ChoiceRenderingModifier.None)]
    public class TriangleWaveform : StimulusPropertyGroup, IWaveform
    {
        /// <summary>
        /// asin(cos(angle)) runs linearly between -pi/2 and pi/2, and scaling by 2/pi gives a
        /// triangle from -1 to 1 that peaks at angle 0. A unit-peak triangle has an RMS of
        /// 1/sqrt(3), which is the factor passed below.
        /// </summary>
        private static double Shape(double angle) => 2.0 / Math.PI * Math.Asin(Math.Cos(angle));

        IBGCStream IWaveform.GetStream(IEnumerable<ComplexCarrierTone> components) =>
            new StreamAdder(components.Select(x => (IBGCStream)new PeriodicWaveStream(x, Shape, 1.0 / Math.Sqrt(3.0))));

        IBGCStream IWaveform.GetStream(ComplexCarrierTone component) => new PeriodicWaveStream(component, Shape, 1.0 / Math.Sqrt(3.0));
    }

    //An endless mono wave of a tone's frequency, magnitude and phase, in the given shape of period 2 pi
    public class PeriodicWaveStream : RALNOFENStream
    {
        private readonly ComplexCarrierTone tone;
        private readonly Func<double, double> shape;
        private readonly double rmsFactor;
        /// <summary>
        /// This is the sample index that carries across calls to Read. Seek and Reset are the only
        /// ways to move it.
        /// </summary>
        private int position;

        public PeriodicWaveStream(ComplexCarrierTone tone, Func<double, double> shape, double rmsFactor)
        {
            this.tone = tone;
            this.shape = shape;
            this.rmsFactor = rmsFactor;
        }

        public override int Channels => 1;
        public override int ChannelSamples => int.MaxValue;
        public override int TotalSamples => int.MaxValue;

        /// <summary>
        /// Each output sample is the magnitude times shape(2π·f·t + phase), with t = position /
        /// SamplingRate. For example, with a rate of 1000, position 100 and 10 Hz, t is 0.1 s and
        /// the angle is 2π plus the phase. The method always fills and returns count, so the stream
        /// never reports an end.
        /// </summary>
        public override int Read(float[] data, int offset, int count)
        {
            // Only the magnitude of the complex amplitude is used. The phase offset comes from
            // SpectralPhase instead.
            double magnitude = tone.Amplitude.Magnitude;
            for (int i = 0; i < count; i++)
            {
                double time = position++ / (double)SamplingRate;
                data[offset + i] = (float)(magnitude * shape(2.0 * Math.PI * tone.Frequency * time + tone.SpectralPhase));
            }
            return count;
        }

        public override void Seek(int position) => this.position = position;
        public override void Reset() => position = 0;
        /// <summary>
        /// Reports the shape's unit-peak RMS scaled by the magnitude. For example, a triangle with
        /// magnitude 0.5 gives 0.5/sqrt(3), about 0.289.
        /// </summary>
        public override IEnumerable<double> GetChannelRMS() => new[] { rmsFactor * tone.Amplitude.Magnitude };
    }
}
