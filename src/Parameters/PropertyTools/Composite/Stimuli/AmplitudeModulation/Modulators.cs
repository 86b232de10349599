// The amplitude modulation forms (sine, negative cosine, sine-modulated signed envelope).
using System;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Envelopes;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.AmplitudeModulation
{
    //An endless envelope whose gain is a function of time in seconds
    public class FunctionEnvelope : BGCEnvelopeStream
    {
        private readonly Func<double, double> function;

        public FunctionEnvelope(Func<double, double> function)
        {
            this.function = function;
        }

        /// <summary>
        /// int.MaxValue samples make the envelope effectively endless, so it can gate a stimulus of
        /// any length.
        /// </summary>
        public override int Samples => int.MaxValue;
        /// <summary>
        /// The sample index is turned into seconds before the function is applied; at 44100 Hz,
        /// index 22050 is t = 0.5 s.
        /// </summary>
        protected override float Value(int index) => (float)function(index / (double)SamplingRate);
    }

    [DoubleFieldDisplay("ModulationDepth", "Modulation Depth", 1.0, 0.0, 1.0, "")]
    public abstract class RateModulator : StimulusPropertyGroup, IAmplitudeModulator
    {
        [AppendSelection(typeof(RovingModulationRate), typeof(ControlledModulationRate))]
        public IModulationRate ModulationRate { get; set; }

        [DisplayInputField("ModulationDepth")]
        public double ModulationDepth { get; set; }

        [DisplayInputFieldKey("ModulationDepth")]
        public string ModulationDepthKey { get; set; }

        protected abstract double Gain(double phase, double depth);

        IBGCEnvelopeStream IAmplitudeModulator.GetEnvelope()
        {
            // Rate and depth are read once into locals that the lambda captures. Later edits to
            // the properties therefore do not change an envelope already made.
            double rate = ModulationRate.GetRate();
            double depth = ModulationDepth;
            // The phase is 2π·rate·t, so at 8 Hz the envelope completes one cycle every 0.125 s.
            return new FunctionEnvelope(t => Gain(2.0 * Math.PI * rate * t, depth));
        }

        /// <summary>
        /// Divides the number of cycles by the rate in hertz: 4 cycles at 8 Hz is 0.5 s, and a rate
        /// of 0 gives infinity.
        /// </summary>
        double IAmplitudeModulator.TimeToCycleCount(int cycles) => cycles / ModulationRate.GetRate();
    }

    [PropertyChoiceTitle("Sine", "")]
    [PropertyChoiceInfo("Sinusoidal amplitude modulation, peaking at full scale.")]
    public class SineModulator : RateModulator
    {
        /// <summary>
        /// Dividing by 1 + depth keeps the peak at 1. Depth 1 spans 0 to 1, depth 0.5 spans 1/3 to
        /// 1, and at t = 0 the gain is 1/(1 + depth).
        /// </summary>
        protected override double Gain(double phase, double depth) => (1.0 + depth * Math.Sin(phase)) / (1.0 + depth);
    }

    [PropertyChoiceTitle("Negative Cosine", "")]
    [PropertyChoiceInfo("Amplitude modulation that starts at its minimum, peaking at full scale.")]
    public class NegativeCosineModulator : RateModulator
    {
        /// <summary>
        /// At t = 0 cos is 1, so the gain starts at its minimum of (1 − depth)/(1 + depth), which
        /// is 0 at full depth.
        /// </summary>
        protected override double Gain(double phase, double depth) => (1.0 - depth * Math.Cos(phase)) / (1.0 + depth);
    }

    [PropertyChoiceTitle("Sine-Modulated Envelope", "")]
    [PropertyChoiceInfo("The signal is multiplied by a signed sine envelope (suppressed carrier), whose sign flips each half cycle.")]
    public class SineModulatedEnvelopeModulator : RateModulator
    {
        /// <summary>
        /// This gain is not normalized and is signed: it runs from −depth to +depth and is 0 at t =
        /// 0.
        /// </summary>
        protected override double Gain(double phase, double depth) => depth * Math.Sin(phase);
    }
}
