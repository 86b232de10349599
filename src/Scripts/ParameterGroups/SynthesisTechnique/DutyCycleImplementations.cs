/*
 * Duty-cycle sources that a synthesis setup can choose between. Each class takes its storage and
 * value logic from a shared parameter base and only adapts it to IDutyCycle by returning that
 * base's current value. The display attributes bind the inherited fields to editor inputs and keep
 * every duty-cycle field within 0 to 1.
 */
using UnityEngine;
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    /// <summary>
    /// Returns the value entered in the editor unchanged; the default is 0.5.
    /// </summary>
    [DoubleFieldDisplay("Value", "Duty Cycle", 0.5, 0.0, 1.0, "")]
    public class FixedDutyCycle : SimpleValueStore<double>, IDutyCycle
    {
        double IDutyCycle.GetDutyCycle()
        {
            return Value;
        }
    }

    /// <summary>
    /// Identical to RovingDutyCycle123 except for the generation-frequency dropdown, which here
    /// defaults to index 0 of the GenFreq0123 choices instead of index 1 of GenFreq123.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 0, "GenFreq0123")]
    [DoubleFieldDisplay("LowerBound", "Duty Cycle Lower Bound", 0.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("UpperBound", "Duty Cycle Upper Bound", 1.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("CentralValue", "Duty Cycle Central Value", 0.5, 0.0, 1.0, "")]
    [DoubleFieldDisplay("RovingRadius", "Duty Cycle Roving Radius", 0.5, 0.0, 1.0, "")]
    public class RovingDutyCycle : RandomizingLinearDoubleProperty, IDutyCycle
    {
        double IDutyCycle.GetDutyCycle()
        {
            return DoubleValue;
        }
    }

    /// <summary>
    /// The default bounds are 0 and 1 with centre 0.5 and radius 0.5, so the default radius reaches
    /// exactly to both bounds.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Duty Cycle Lower Bound", 0.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("UpperBound", "Duty Cycle Upper Bound", 1.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("CentralValue", "Duty Cycle Central Value", 0.5, 0.0, 1.0, "")]
    [DoubleFieldDisplay("RovingRadius", "Duty Cycle Roving Radius", 0.5, 0.0, 1.0, "")]
    public class RovingDutyCycle123 : RandomizingLinearDoubleProperty, IDutyCycle
    {
        double IDutyCycle.GetDutyCycle()
        {
            return DoubleValue;
        }
    }

    /// <summary>
    /// Returns whatever GetValue of ControlledSimpleDoubleProperty yields; the base value 0.5 and
    /// step 0.125 both sit inside min 0 and max 1.
    /// </summary>
    [DoubleFieldDisplay("BaseValue", "Base Duty Cycle", 0.5, 0.0, 1.0, "")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Duty Cycle", 0.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("Min", "Minimum Duty Cycle", 0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("Max", "Maximum Duty Cycle", 1, 0.0, 1.0, "")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 100, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.125, 0.0, 1.0, "")]
    public class ControlledSimpleDutyCycle : ControlledSimpleDoubleProperty, IDutyCycle
    {
        double IDutyCycle.GetDutyCycle()
        {
            return GetValue();
        }
    }
}
