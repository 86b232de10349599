/*
 * Supplies the softer-ear level in dB from a ControlledSimpleDoubleProperty. GetLevel ignores the
 * targetLevel argument and returns GetValue, so this level does not follow the target it is given.
 */
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    [DoubleFieldDisplay("BaseValue", "Base Softer Tone Level", 50, -100, 200, "dB")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Softer Tone Level", 0, -100, 200, "dB")]
    [DoubleFieldDisplay("Min", "Minimum Softer Tone Level", -20, -100, 200, "dB")]
    [DoubleFieldDisplay("Max", "Maximum Softer Tone Level", 90, -100, 200, "dB")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 200, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 200, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2, 0, 200, "dB")]
    public class ControlledSofterEarLevel : ControlledSimpleDoubleProperty, ISofterEarLevel
    {
        double ISofterEarLevel.GetLevel(double targetLevel)
        {
            return GetValue();
        }
    }
}
