// Fixed and roving intertrial intervals and inter-stimulus durations (shown in ms, given in seconds).
using RALNOFEN.Parameters;

namespace Stimuli
{
    [DoubleFieldDisplay("Value", "Intertrial Interval", 1000.0, 0.0, 100000.0, "ms")]
    public class FixedIntertrialInterval : SimpleValueStore<double>, IIntertrialInterval
    {
        /// <summary>
        /// Value is entered in milliseconds and scaled to seconds, so the default 1000 ms gives 1.0
        /// s. The implementation is explicit, so it is reachable only through an
        /// IIntertrialInterval reference.
        /// </summary>
        double IIntertrialInterval.GetDuration()
        {
            return 0.001 * Value;
        }
    }

    /// <summary>
    /// Generation Frequency defaults to 2 from the GenFreq023 list, whereas the carrier and filter
    /// rovers default to 1 from GenFreq123.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq023")]
    [DoubleFieldDisplay("LowerBound", "Intertrial Interval Lower Bound", 750.0, 0.0, 100000.0, "ms")]
    [DoubleFieldDisplay("UpperBound", "Intertrial Interval Upper Bound", 1250.0, 0.0, 100000.0, "ms")]
    [DoubleFieldDisplay("CentralValue", "Intertrial Interval Central Value", 1000.0, 0.0, 100000.0, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Intertrial Interval Roving Radius", 250.0, 0.0, 100000.0, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Intertrial Interval Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingIntertrialInterval : RandomizingDoubleProperty, IIntertrialInterval
    {
        double IIntertrialInterval.GetDuration()
        {
            // DoubleValue is in milliseconds like the fixed value; the default bounds of 750 and
            // 1250 ms correspond to 0.75 and 1.25 s.
            return 0.001 * DoubleValue;
        }
    }

    [DoubleFieldDisplay("Value", "Inter-Stimulus Duration", 500.0, 0.0, 100000.0, "ms")]
    public class FixedInterStimulusDuration : SimpleValueStore<double>, IInterStimulusDuration
    {
        double IInterStimulusDuration.GetDuration()
        {
            // Uses the same milliseconds-to-seconds scaling, so the default 500 ms becomes 0.5 s.
            return 0.001 * Value;
        }
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq023")]
    [DoubleFieldDisplay("LowerBound", "Inter-Stimulus Duration Lower Bound", 300.0, 0.0, 100000.0, "ms")]
    [DoubleFieldDisplay("UpperBound", "Inter-Stimulus Duration Upper Bound", 700.0, 0.0, 100000.0, "ms")]
    [DoubleFieldDisplay("CentralValue", "Inter-Stimulus Duration Central Value", 500.0, 0.0, 100000.0, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Inter-Stimulus Duration Roving Radius", 200.0, 0.0, 100000.0, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Inter-Stimulus Duration Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingInterStimulusDuration : RandomizingDoubleProperty, IInterStimulusDuration
    {
        double IInterStimulusDuration.GetDuration()
        {
            // A roved value of 300 ms returns 0.3 s; like the others, this is reachable only
            // through the interface.
            return 0.001 * DoubleValue;
        }
    }
}
