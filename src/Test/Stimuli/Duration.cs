/*
 * Provides four interchangeable ways to configure a stimulus duration, each exposing it through
 * ISimulusDuration in seconds. The entry fields hold milliseconds, so every implementation
 * multiplies by 0.001. The two controlled variants take their value from an inherited GetValue,
 * the fixed variants from a stored value, and the roving variant from an inherited randomized
 * DoubleValue. Only ControlledStimulusDuration and FixedStimulusDuration pass the target flag on
 * to the base class; the other two return the same duration for target and non-target.
 */
using UnityEngine;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.UI;

namespace Stimuli
{
    /// <summary>
    /// The numeric arguments read as default, lower limit and upper limit, all in milliseconds
    /// here; for example, Max defaults to 1500 ms within 0 to 10000.
    /// </summary>
    [DoubleFieldDisplay("BaseValue", "Base Duration", 500, 0, 10000, "ms")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Duration", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Min", "Minimum Duration", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Max", "Maximum Duration", 1500, 0, 10000, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard Duration", 500, 0, 10000, "ms")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2f, 1f, 100000f)]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10f, 1f, 10000)]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2f, 0f, 10000, "ms")]
    public class ControlledStimulusDuration : ControlledDoubleProperty, ISimulusDuration
    {
        /// <summary>
        /// The target flag goes to the inherited GetValue, and the millisecond result is scaled to
        /// seconds, so 500 ms becomes 0.5 s.
        /// </summary>
        double ISimulusDuration.GetStimulusDuration(bool target)
        {
            return 0.001 * GetValue(target);
        }
    }

    [DoubleFieldDisplay("BaseValue", "Base Duration", 500, 0, 10000, "ms")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Duration", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Min", "Minimum Duration", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Max", "Maximum Duration", 1500, 0, 10000, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard Duration", 500, 0, 10000, "ms")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2f, 1f, 100000f)]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10f, 1f, 10000)]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2f, 0f, 10000, "ms")]
    public class ControlledSimpleStimulusDuration : ControlledSimpleDoubleProperty, ISimulusDuration
    {
        double ISimulusDuration.GetStimulusDuration(bool target)
        {
            // The target flag is ignored here because the simple base GetValue takes no argument,
            // so target and non-target stimuli get the same duration.
            return 0.001 * GetValue();
        }
    }

    [DoubleFieldDisplay("Value", "Duration", 1000, 0, 10000, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard Duration", 1000, 0, 10000, "ms")]
    public class FixedStimulusDuration : SimpleDoubleValueStore, ISimulusDuration
    {
        double ISimulusDuration.GetStimulusDuration(bool target)
        {
            // Passes target through like the controlled variant; a stored 1000 ms yields 1.0 s.
            return 0.001 * GetValue(target);
        }
    }

    [DoubleFieldDisplay("Value", "Duration", 1000, 0, 10000, "ms")]
    public class FixedSimpleStimulusDuration : SimpleValueStore<double>, ISimulusDuration
    {
        double ISimulusDuration.GetStimulusDuration(bool target)
        {
            // Reads the single stored Value and ignores target, so the default 1000 ms gives 1.0 s
            // for every stimulus.
            return 0.001 * Value;
        }
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Duration Lower Bound", 500, 0, 10000, "ms")]
    [DoubleFieldDisplay("UpperBound", "Duration Upper Bound", 1500, 0, 10000, "ms")]
    [DoubleFieldDisplay("CentralValue", "Duration Central Value", 1000, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Duration Roving Radius", 500, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Duration Roving Radial Factor", 2f, 1f, 100000f)]
    public class RovingStimulusDuration : RandomizingDoubleProperty, ISimulusDuration
    {
        double ISimulusDuration.GetStimulusDuration(bool target)
        {
            // Converts the current randomized value from milliseconds to seconds; target is
            // ignored, so both kinds of stimulus share whatever value DoubleValue holds at the
            // time of the call.
            return 0.001 * DoubleValue;
        }
    }
}
