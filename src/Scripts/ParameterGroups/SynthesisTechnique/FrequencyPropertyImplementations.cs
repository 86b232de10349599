/*
 * Frequency sources offered wherever a frequency must be chosen; each class only forwards the
 * current value of its inherited fixed, randomizing or controlled parameter base through
 * IFrequency.GetFrequency. Each kind has a normal variant with defaults around 1000 Hz and a _Low
 * variant with defaults around 200 Hz, and every field accepts 0 to 100000. The _Low variants are
 * the ones offered for the harmonic-complex base frequency and the spectral-range lower edge. The
 * normal ones are offered for single frequencies, band centres and the range upper edge.
 */
using UnityEngine;
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    /// <summary>
    /// Returns the entered Value unchanged, with a default of 1000 Hz.
    /// </summary>
    [DoubleFieldDisplay("Value", "Frequency", 1000.0, 0.0, 100000.0, "Hz")]
    public class FixedFrequency : SimpleValueStore<double>, IFrequency
    {
        double IFrequency.GetFrequency()
        {
            return Value;
        }
    }

    /// <summary>
    /// Same as FixedFrequency except that the default is 200 Hz.
    /// </summary>
    [DoubleFieldDisplay("Value", "Frequency", 200.0, 0.0, 100000.0, "Hz")]
    public class FixedFrequency_Low : SimpleValueStore<double>, IFrequency
    {
        double IFrequency.GetFrequency()
        {
            return Value;
        }
    }

    /// <summary>
    /// The default bounds of 900 and 1111 Hz each lie about a factor of 1.11 below and above the
    /// 1000 Hz centre. RovingRadialFactor must be at least 1.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Frequency Lower Bound", 900.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Frequency Upper Bound", 1111.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Frequency Central Value", 1000.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Frequency Roving Radius", 100.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Frequency Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class Roving123Frequency : RandomizingDoubleProperty, IFrequency
    {
        double IFrequency.GetFrequency()
        {
            return DoubleValue;
        }
    }

    /// <summary>
    /// The 200 Hz counterpart of Roving123Frequency, with bounds of 180 to 222 Hz and a radius of
    /// 20 Hz.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Frequency Lower Bound", 180.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Frequency Upper Bound", 222.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Frequency Central Value", 200.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Frequency Roving Radius", 20.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Frequency Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class Roving123Frequency_Low : RandomizingDoubleProperty, IFrequency
    {
        double IFrequency.GetFrequency()
        {
            return DoubleValue;
        }
    }

    /// <summary>
    /// Differs from Roving123Frequency only in offering the GenFreq0123 choice list; its default
    /// index is still 1.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq0123")]
    [DoubleFieldDisplay("LowerBound", "Frequency Lower Bound", 900.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Frequency Upper Bound", 1111.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Frequency Central Value", 1000.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Frequency Roving Radius", 100.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Frequency Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class Roving0123Frequency : RandomizingDoubleProperty, IFrequency
    {
        double IFrequency.GetFrequency()
        {
            return DoubleValue;
        }
    }

    /// <summary>
    /// Forwards GetValue of the controlled base. The defaults start at 1000 Hz inside a 200 to 8000
    /// Hz range, with 10 Hz base steps and 13 steps to the major factor of 2.
    /// </summary>
    [DoubleFieldDisplay("BaseValue", "Base Frequency", 1000, 0.0, 100000, "Hz")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Frequency", 0.0, 0.0, 100000, "Hz")]
    [DoubleFieldDisplay("Min", "Minimum Frequency", 200, 0.0, 100000, "Hz")]
    [DoubleFieldDisplay("Max", "Maximum Frequency", 8000, 0.0, 100000, "Hz")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 13, 1, 100000, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 10.0, 0.0, 100000, "Hz")]
    public class ControlledFrequency : ControlledSimpleDoubleProperty, IFrequency
    {
        double IFrequency.GetFrequency()
        {
            return GetValue();
        }
    }

    /// <summary>
    /// The low counterpart of ControlledFrequency, starting at 200 Hz within a range of 10 to 400
    /// Hz.
    /// </summary>
    [DoubleFieldDisplay("BaseValue", "Base Frequency", 200, 0.0, 100000, "Hz")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Frequency", 0.0, 0.0, 100000, "Hz")]
    [DoubleFieldDisplay("Min", "Minimum Frequency", 10, 0.0, 100000, "Hz")]
    [DoubleFieldDisplay("Max", "Maximum Frequency", 400, 0.0, 100000, "Hz")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 13, 1, 100000, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 10.0, 0.0, 100000, "Hz")]
    public class ControlledFrequency_Low : ControlledSimpleDoubleProperty, IFrequency
    {
        double IFrequency.GetFrequency()
        {
            return GetValue();
        }
    }
}
