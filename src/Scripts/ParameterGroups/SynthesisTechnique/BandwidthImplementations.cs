// Fixed, roving and controlled bandwidths around a center frequency (linear in Hz, exponential in octaves), and a spectral constraint range.
using RALNOFEN.Parameters;
using static System.Math;

namespace Stimuli.Synthesized
{
    /// <summary>
    /// Turns a center frequency and a bandwidth into a (low, high) frequency pair. The Hz-based
    /// classes use Linear and the octave-based ones use Exponential.
    /// </summary>
    public static class BandwidthRanges
    {
        /// <summary>
        /// Half the bandwidth goes on each side, and the low edge is clamped at 0. For example,
        /// center 1000 with bandwidth 500 gives (750, 1250). Center 200 with bandwidth 500 gives
        /// (0, 450), which is no longer centered on 200.
        /// </summary>
        public static (double, double) Linear(double centerFreq, double bandwidth)
        {
            return (Max(0.0, centerFreq - 0.5 * bandwidth), centerFreq + 0.5 * bandwidth);
        }

        /// <summary>
        /// Geometric spread: the high/low ratio is 2^octaves and the center is their geometric
        /// mean. For example, 1000 Hz and 1 octave give about (707.1, 1414.2). 0 octaves gives
        /// (centerFreq, centerFreq).
        /// </summary>
        public static (double, double) Exponential(double centerFreq, double octaves)
        {
            return (centerFreq * Pow(2.0, -0.5 * octaves), centerFreq * Pow(2.0, 0.5 * octaves));
        }
    }

    /// <summary>
    /// The bandwidth is the stored Value, read on each GetRange call.
    /// </summary>
    [PropertyChoiceTitle("Fixed Linear Bandwidth", "", ChoiceRenderingModifier.None)]
    [DoubleFieldDisplay("Value", "Bandwidth", 500.0, 0.0, 100000.0, "Hz")]
    public class FixedLinearBandwidth : SimpleValueStore<double>, IBandwidth
    {
        (double, double) IBandwidth.GetRange(double centerFreq) => BandwidthRanges.Linear(centerFreq, Value);
    }

    [PropertyChoiceTitle("Fixed Exponential Bandwidth", "", ChoiceRenderingModifier.None)]
    [DoubleFieldDisplay("Value", "Bandwidth", 1.0, 0.0, 20.0, "octaves")]
    public class FixedExponentialBandwidth : SimpleValueStore<double>, IBandwidth
    {
        (double, double) IBandwidth.GetRange(double centerFreq) => BandwidthRanges.Exponential(centerFreq, Value);
    }

    /// <summary>
    /// The bandwidth is whatever DoubleValue holds at the time of the call. The center frequency
    /// passes through unchanged.
    /// </summary>
    [PropertyChoiceTitle("Roving Linear Bandwidth", "", ChoiceRenderingModifier.None)]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Bandwidth Lower Bound", 400.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Bandwidth Upper Bound", 600.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Bandwidth Central Value", 500.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Bandwidth Roving Radius", 100.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Bandwidth Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingLinearBandwidth : RandomizingDoubleProperty, IBandwidth
    {
        (double, double) IBandwidth.GetRange(double centerFreq) => BandwidthRanges.Linear(centerFreq, DoubleValue);
    }

    [PropertyChoiceTitle("Roving Exponential Bandwidth", "", ChoiceRenderingModifier.None)]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Bandwidth Lower Bound", 0.5, 0.0, 20.0, "octaves")]
    [DoubleFieldDisplay("UpperBound", "Bandwidth Upper Bound", 1.5, 0.0, 20.0, "octaves")]
    [DoubleFieldDisplay("CentralValue", "Bandwidth Central Value", 1.0, 0.0, 20.0, "octaves")]
    [DoubleFieldDisplay("RovingRadius", "Bandwidth Roving Radius", 0.5, 0.0, 20.0, "octaves")]
    [DoubleFieldDisplay("RovingRadialFactor", "Bandwidth Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingExponentialBandwidth : RandomizingDoubleProperty, IBandwidth
    {
        (double, double) IBandwidth.GetRange(double centerFreq) => BandwidthRanges.Exponential(centerFreq, DoubleValue);
    }

    /// <summary>
    /// The bandwidth comes from GetValue() at the time of the call, so each range reflects the
    /// controlled value's current state.
    /// </summary>
    [PropertyChoiceTitle("Controlled Linear Bandwidth", "", ChoiceRenderingModifier.None)]
    [DoubleFieldDisplay("BaseValue", "Base Bandwidth", 500.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Bandwidth", 0.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("Min", "Minimum Bandwidth", 0.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("Max", "Maximum Bandwidth", 4000.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 13, 1, 100000, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 50.0, 0.0, 100000.0, "Hz")]
    public class ControlledLinearBandwidth : ControlledSimpleDoubleProperty, IBandwidth
    {
        (double, double) IBandwidth.GetRange(double centerFreq) => BandwidthRanges.Linear(centerFreq, GetValue());
    }

    /// <summary>
    /// The octave counterpart of the controlled linear class, going through Exponential instead.
    /// </summary>
    [PropertyChoiceTitle("Controlled Exponential Bandwidth", "", ChoiceRenderingModifier.None)]
    [DoubleFieldDisplay("BaseValue", "Base Bandwidth", 1.0, 0.0, 20.0, "octaves")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Bandwidth", 0.0, 0.0, 20.0, "octaves")]
    [DoubleFieldDisplay("Min", "Minimum Bandwidth", 0.0, 0.0, 20.0, "octaves")]
    [DoubleFieldDisplay("Max", "Maximum Bandwidth", 4.0, 0.0, 20.0, "octaves")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 13, 1, 100000, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.1, 0.0, 20.0, "octaves")]
    public class ControlledExponentialBandwidth : ControlledSimpleDoubleProperty, IBandwidth
    {
        (double, double) IBandwidth.GetRange(double centerFreq) => BandwidthRanges.Exponential(centerFreq, GetValue());
    }

    /// <summary>
    /// GetLimits returns the two bounds exactly as set. It does not reorder or clamp them, so a
    /// lower bound above the upper bound is passed on as is.
    /// </summary>
    [PropertyChoiceTitle("Range", "", ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo("Components are only created (and counted) between the lower and upper bounds.")]
    [DoubleFieldDisplay("LowerBound", "Frequency Lower Bound", 500.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Frequency Upper Bound", 2000.0, 0.0, 100000.0, "Hz")]
    public class SpectralConstraintRange : StimulusPropertyGroup, ISpectralConstraints
    {
        /// <summary>
        /// The DisplayInputField names match the DoubleFieldDisplay keys above, LowerBound and
        /// UpperBound, which is how each property is paired with its field.
        /// </summary>
        [DisplayInputField("LowerBound")]
        public double LowerBound { get; set; }

        [DisplayInputField("UpperBound")]
        public double UpperBound { get; set; }

        (double lowerBound, double upperBound) ISpectralConstraints.GetLimits() => (LowerBound, UpperBound);
    }
}
