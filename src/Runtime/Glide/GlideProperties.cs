// The glide's frequency change (delta or factor), direction and function choices.
using System;
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Glide
{
    //The final frequency is the start frequency plus the delta going up, minus it going down (never below 1 Hz)
    [PropertyChoiceTitle("Delta", "Delta")]
    public class DeltaFrequencyChange : StimulusPropertyGroup, IFrequencyChange
    {
        [AppendSelection(typeof(FixedFrequencyChangeDelta), typeof(RovingFrequencyChangeDelta), typeof(ControlledFrequencyChangeDelta))]
        public IFrequencyChangeDelta FrequencyChangeDelta { get; set; }

        double IFrequencyChange.GetFinalFrequency(double frequency, bool target, GlideDirection direction)
        {
            double delta = FrequencyChangeDelta.GetFrequencyChangeDelta(target);
            // The result is floored at 1 Hz; for example, 250 Hz going down by 400 Hz would be
            // -150 Hz, which becomes 1 Hz.
            return Math.Max(1.0, direction == GlideDirection.Down ? frequency - delta : frequency + delta);
        }
    }

    //The final frequency is the start frequency times the factor going up, over it going down
    [PropertyChoiceTitle("Factor", "Factor")]
    public class FactorFrequencyChange : StimulusPropertyGroup, IFrequencyChange
    {
        [AppendSelection(typeof(FixedFrequencyChangeFactor), typeof(RovingFrequencyChangeFactor), typeof(ControlledFrequencyChangeFactor))]
        public IFrequencyChangeFactor FrequencyChangeFactor { get; set; }

        double IFrequencyChange.GetFinalFrequency(double frequency, bool target, GlideDirection direction)
        {
            // The factor is floored at 1e-6 so the division never uses zero or a negative value;
            // for example, 400 Hz with a factor of 1.5 gives 600 Hz going up and about 266.7 Hz
            // going down.
            double factor = Math.Max(1e-6, FrequencyChangeFactor.GetFrequencyChangeFactor(target));
            return direction == GlideDirection.Down ? frequency / factor : frequency * factor;
        }
    }

    /// <summary>
    /// The change is given in Hz and is added or subtracted by DeltaFrequencyChange according to
    /// the direction.
    /// </summary>
    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Frequency Change", 200, 0, 100000, "Hz")]
    [DoubleFieldDisplay("StandardValue", "Standard Frequency Change", 0, 0, 100000, "Hz")]
    public class FixedFrequencyChangeDelta : SimpleDoubleValueStore, IFrequencyChangeDelta
    {
        double IFrequencyChangeDelta.GetFrequencyChangeDelta(bool target) => GetValue(target);
    }

    [PropertyChoiceTitle("Roving")]
    [DoubleFieldDisplay("LowerBound", "Frequency Change Lower Bound", 100, 0, 100000, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Frequency Change Upper Bound", 300, 0, 100000, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Frequency Change Central Value", 200, 0, 100000, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Frequency Change Roving Radius", 100, 0, 100000, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Frequency Change Roving Radial Factor", 2, 1, 100000, "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    public class RovingFrequencyChangeDelta : RandomizingDoubleProperty, IFrequencyChangeDelta
    {
        double IFrequencyChangeDelta.GetFrequencyChangeDelta(bool target) => DoubleValue;
    }

    [PropertyChoiceTitle("Controlled")]
    [DoubleFieldDisplay("BaseValue", "Base Frequency Change", 400, 0, 100000, "Hz")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Frequency Change", 0, 0, 100000, "Hz")]
    [DoubleFieldDisplay("Min", "Minimum Frequency Change", 0, 0, 100000, "Hz")]
    [DoubleFieldDisplay("Max", "Maximum Frequency Change", 2000, 0, 100000, "Hz")]
    [DoubleFieldDisplay("StandardValue", "Standard Frequency Change", 0, 0, 100000, "Hz")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 10000, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 40, 0, 100000, "Hz")]
    public class ControlledFrequencyChangeDelta : ControlledDoubleProperty, IFrequencyChangeDelta
    {
        double IFrequencyChangeDelta.GetFrequencyChangeDelta(bool target) => GetValue(target);
    }

    /// <summary>
    /// Factor fields start at 1, so the direction alone decides whether the glide rises or falls.
    /// </summary>
    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Frequency Change Factor", 1.5, 1, 100, "")]
    [DoubleFieldDisplay("StandardValue", "Standard Frequency Change Factor", 1, 1, 100, "")]
    public class FixedFrequencyChangeFactor : SimpleDoubleValueStore, IFrequencyChangeFactor
    {
        double IFrequencyChangeFactor.GetFrequencyChangeFactor(bool target) => GetValue(target);
    }

    [PropertyChoiceTitle("Roving")]
    [DoubleFieldDisplay("LowerBound", "Frequency Change Factor Lower Bound", 1.25, 1, 100, "")]
    [DoubleFieldDisplay("UpperBound", "Frequency Change Factor Upper Bound", 2, 1, 100, "")]
    [DoubleFieldDisplay("CentralValue", "Frequency Change Factor Central Value", 1.5, 1, 100, "")]
    [DoubleFieldDisplay("RovingRadius", "Frequency Change Factor Roving Radius", 0.25, 0, 100, "")]
    [DoubleFieldDisplay("RovingRadialFactor", "Frequency Change Factor Roving Radial Factor", 2, 1, 100000, "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    public class RovingFrequencyChangeFactor : RandomizingDoubleProperty, IFrequencyChangeFactor
    {
        double IFrequencyChangeFactor.GetFrequencyChangeFactor(bool target) => DoubleValue;
    }

    [PropertyChoiceTitle("Controlled")]
    [DoubleFieldDisplay("BaseValue", "Base Frequency Change Factor", 2, 1, 100, "")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Frequency Change Factor", 1, 1, 100, "")]
    [DoubleFieldDisplay("Min", "Minimum Frequency Change Factor", 1, 1, 100, "")]
    [DoubleFieldDisplay("Max", "Maximum Frequency Change Factor", 4, 1, 100, "")]
    [DoubleFieldDisplay("StandardValue", "Standard Frequency Change Factor", 1, 1, 100, "")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 10000, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.2, 0, 100, "")]
    public class ControlledFrequencyChangeFactor : ControlledDoubleProperty, IFrequencyChangeFactor
    {
        double IFrequencyChangeFactor.GetFrequencyChangeFactor(bool target) => GetValue(target);
    }

    [PropertyChoiceTitle("Fixed")]
    [EnumDropdownDisplay("Value", "Direction", 0, "GetGlideChoices")]
    [EnumDropdownDisplay("StandardValue", "Standard Direction", 0, "GetGlideChoices")]
    public class FixedGlideDirection : SimpleValueStore<GlideDirection>, IGlideDirection
    {
        /// <summary>
        /// Hides the base StandardBehavior so that a direction-typed behaviour, mirrored or split,
        /// can be chosen.
        /// </summary>
        [AppendSelection(typeof(MirroredStandardBehavior<GlideDirection>), typeof(SplitStandardBehavior<GlideDirection>))]
        public new IStandardBehavior<GlideDirection> StandardBehavior { get; set; }

        /// <summary>
        /// The target interval uses Value directly, and the standard interval's direction is
        /// derived from Value by the chosen behaviour.
        /// </summary>
        GlideDirection IGlideDirection.GetGlideDirection(bool target) => target ? Value : StandardBehavior.GetStandard(Value);

        public static List<ValueNamePair> GetGlideChoices()
        {
            // Code 0 names Up and code 1 names Down, the same two codes that RandomGlideDirection
            // draws.
            return new List<ValueNamePair>()
            {
                new ValueNamePair(0, GlideDirection.Up.ToString()),
                new ValueNamePair(1, GlideDirection.Down.ToString())
            };
        }
    }

    //Up or down with equal chance, drawn anew at the generation frequency; both intervals of a trial share it
    [PropertyChoiceTitle("Random")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    public class RandomGlideDirection : RovingValue<GlideDirection>, IGlideDirection
    {
        /// <summary>
        /// The upper bound 2 is exclusive, so only 0 or 1 is drawn and cast to the direction.
        /// </summary>
        protected override GlideDirection Draw() => (GlideDirection)Randomizer.Next(0, 2);

        GlideDirection IGlideDirection.GetGlideDirection(bool target) => CurrentValue;
    }

    //Fills the samples with the tone whose instantaneous frequency moves from its own to the final frequency,
    //the normalized frequency envelope (0 at the start, 1 at the end) following the function
    public abstract class GlideFunctionBase : StimulusPropertyGroup, IGlideFunction
    {
        /// <summary>
        /// Returns the instantaneous frequency in Hz at a position from 0 at the first sample to 1
        /// at the last.
        /// </summary>
        protected abstract double GetFrequency(double start, double end, double position);

        public void PopulateSamples(float[] samples, ComplexCarrierTone tone, double finalFrequency)
        {
            // This is the phase advance in radians per sample for each hertz of frequency.
            double step = 2.0 * Math.PI / StimulusBase.DefaultSamplingRate;
            double phase = 0.0;
            // Dividing by length minus one lets the last sample reach position 1 exactly; the
            // floor of 1 keeps a one-sample buffer at position 0 instead of dividing by zero. It
            // is a double, so i / last is a fractional division.
            double last = Math.Max(1, samples.Length - 1);
            for (int i = 0; i < samples.Length; i++)
            {
                // Each sample uses the phase accumulated so far, so the first sample is taken at
                // phase 0.
                samples[i] = (float)tone.amplitude.RealRotation(phase);
                // Adding the phase step by step integrates the frequency, so the pitch moves
                // without phase jumps between samples.
                phase += step * GetFrequency(tone.frequency, finalFrequency, i / last);
            }
        }
    }

    [PropertyChoiceTitle("Linear", "Linear")]
    [PropertyChoiceInfo("The frequency changes by equal steps in Hz.")]
    public class LinearGlideFunction : GlideFunctionBase
    {
        /// <summary>
        /// Example: from 400 Hz to 800 Hz, the midpoint is 600 Hz.
        /// </summary>
        protected override double GetFrequency(double start, double end, double position) => start + (end - start) * position;
    }

    [PropertyChoiceTitle("Exponential", "Exponential")]
    [PropertyChoiceInfo("The frequency changes by equal ratios, at a constant rate in octaves.")]
    public class ExponentialGlideFunction : GlideFunctionBase
    {
        /// <summary>
        /// Example: from 400 Hz to 800 Hz, the midpoint is 400·√2, about 565.7 Hz. A non-positive
        /// endpoint falls back to the linear formula, where the ratio and power would be undefined.
        /// </summary>
        protected override double GetFrequency(double start, double end, double position) =>
            start <= 0.0 || end <= 0.0 ? start + (end - start) * position : start * Math.Pow(end / start, position);
    }
}
