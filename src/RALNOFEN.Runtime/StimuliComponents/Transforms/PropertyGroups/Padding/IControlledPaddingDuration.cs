/*
 * Supplies a padding duration from a ControlledSimpleDoubleProperty whose values are entered in
 * milliseconds. GetDuration multiplies by 0.001 to return seconds, so the default base of 500 ms
 * yields 0.5.
 */
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    [DoubleFieldDisplay("BaseValue", "Base Duration", 500, 0, 10000, "ms")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Duration", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Min", "Minimum Duration", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Max", "Maximum Duration", 1000, 0, 10000, "ms")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 10000, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 10000, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2, 0, 10000, "ms")]
    public class ControlledPaddingDuration : ControlledSimpleDoubleProperty, IPaddingDuration
    {
        double IPaddingDuration.GetDuration()
        {
            return 0.001 * GetValue();
        }
    }
}
