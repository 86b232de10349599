// The fixed, roving and controlled critical frequency of the filter transforms.
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Filters
{
    [PropertyGroupTitle("Critical Frequency", "")]
    public interface ICriticalFrequency : IPropertyGroup
    {
        /// <summary>
        /// Returns the frequency in hertz; every implementation here passes its value through
        /// without unit conversion.
        /// </summary>
        double GetCriticalFrequency();
    }

    [DoubleFieldDisplay("Value", "Critical Frequency", 1000.0, 0.0, 100000.0, "Hz")]
    public class FixedCriticalFrequency : SimpleValueStore<double>, ICriticalFrequency
    {
        /// <summary>
        /// Returns the stored value unchanged; the default is 1000 Hz.
        /// </summary>
        double ICriticalFrequency.GetCriticalFrequency() => Value;
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Critical Frequency Lower Bound", 900.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Critical Frequency Upper Bound", 1111.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Critical Frequency Central Value", 1000.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Critical Frequency Roving Radius", 100.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Critical Frequency Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingCriticalFrequency : RandomizingDoubleProperty, ICriticalFrequency
    {
        /// <summary>
        /// DoubleValue comes from the roving base, whose displayed defaults are 900 to 1111 Hz
        /// around a central 1000 Hz with a 100 Hz radius.
        /// </summary>
        double ICriticalFrequency.GetCriticalFrequency() => DoubleValue;
    }

    /// <summary>
    /// The displayed defaults for the controlled base: a base of 1000 Hz, minimum and maximum
    /// settings of 20 and 16000 Hz, 10 Hz base steps, and 13 steps to a major factor of 2.
    /// </summary>
    [DoubleFieldDisplay("BaseValue", "Base Critical Frequency", 1000, 0.0, 100000, "Hz")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Critical Frequency", 0.0, 0.0, 100000, "Hz")]
    [DoubleFieldDisplay("Min", "Minimum Critical Frequency", 20, 0.0, 100000, "Hz")]
    [DoubleFieldDisplay("Max", "Maximum Critical Frequency", 16000, 0.0, 100000, "Hz")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 13, 1, 100000, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 10.0, 0.0, 100000, "Hz")]
    public class ControlledCriticalFrequency : ControlledSimpleDoubleProperty, ICriticalFrequency
    {
        /// <summary>
        /// GetValue comes from ControlledSimpleDoubleProperty; this class only exposes it through
        /// ICriticalFrequency.
        /// </summary>
        double ICriticalFrequency.GetCriticalFrequency() => GetValue();
    }
}
