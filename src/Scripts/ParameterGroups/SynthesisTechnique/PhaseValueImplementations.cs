/*
 * Phase sources in radians for IndependentPhaseComponent; each returns the current value of its
 * inherited fixed, randomizing or controlled parameter base. Phase fields accept -2π to 2π, except
 * the roving radius, which accepts 0 to 4π.
 */
using UnityEngine;
using RALNOFEN.Parameters;
using System;

namespace Stimuli.Synthesized
{
    /// <summary>
    /// Returns the entered phase unchanged, with a default of 0.
    /// </summary>
    [DoubleFieldDisplay("Value", "Phase", 0.0, -Math.PI * 2, Math.PI * 2, "radians")]
    public class FixedPhaseValue : SimpleValueStore<double>, IPhaseValue
    {
        double IPhaseValue.GetPhase()
        {
            return Value;
        }
    }

    /// <summary>
    /// The defaults cover one full cycle, 0 to 2π, with a radius of π. This class differs from
    /// RandomPhase123Value only in its dropdown, which defaults to index 0 of GenFreq0123 rather
    /// than index 1 of GenFreq123.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 0, "GenFreq0123")]
    [DoubleFieldDisplay("LowerBound", "Phase Lower Bound", 0.0, -Math.PI * 2, Math.PI * 2, "radians")]
    [DoubleFieldDisplay("UpperBound", "Phase Upper Bound", Math.PI * 2, -Math.PI * 2, Math.PI * 2, "radians")]
    [DoubleFieldDisplay("CentralValue", "Phase Central Value", 0.0, -Math.PI * 2, Math.PI * 2, "radians")]
    [DoubleFieldDisplay("RovingRadius", "Phase Roving Radius", Math.PI, 0.0, Math.PI * 4, "radians")]
    public class RandomPhase0123Value : RandomizingLinearDoubleProperty, IPhaseValue
    {
        double IPhaseValue.GetPhase()
        {
            return DoubleValue;
        }
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Phase Lower Bound", 0.0, -Math.PI * 2, Math.PI * 2, "radians")]
    [DoubleFieldDisplay("UpperBound", "Phase Upper Bound", Math.PI * 2, -Math.PI * 2, Math.PI * 2, "radians")]
    [DoubleFieldDisplay("CentralValue", "Phase Central Value", 0.0, -Math.PI * 2, Math.PI * 2, "radians")]
    [DoubleFieldDisplay("RovingRadius", "Phase Roving Radius", Math.PI, 0.0, Math.PI * 4, "radians")]
    public class RandomPhase123Value : RandomizingLinearDoubleProperty, IPhaseValue
    {
        double IPhaseValue.GetPhase()
        {
            return DoubleValue;
        }
    }

    /// <summary>
    /// Starts at 0 and converges toward 2π, within min 0 and max 2π. The base step is π/8, so
    /// sixteen base steps span the full cycle.
    /// </summary>
    [DoubleFieldDisplay("BaseValue", "Base Phase", 0.0, -Math.PI * 2, Math.PI * 2, "radians")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Phase", Math.PI * 2, -Math.PI * 2, Math.PI * 2, "radians")]
    [DoubleFieldDisplay("Min", "Minimum Phase", 0.0, -Math.PI * 2, Math.PI * 2, "radians")]
    [DoubleFieldDisplay("Max", "Maximum Phase", Math.PI * 2, -Math.PI * 2, Math.PI * 2, "radians")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100.0, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 2.0, 1.0, 100.0, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", Math.PI / 8, 0.0, Math.PI * 2, "radians")]
    public class ControlledPhaseValue : ControlledSimpleDoubleProperty, IPhaseValue
    {
        double IPhaseValue.GetPhase()
        {
            return GetValue();
        }
    }
}
