/*
 * Exposes an adaptively controlled delay between clicks, entered in milliseconds, through
 * IInterClickDelay. The value is returned in seconds, which is the unit SequentialClicksRenderer
 * adds to its peak times.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Clicks
{
    [DoubleFieldDisplay("BaseValue", "Base InterClick Delay", 20, 0, 10000, "ms")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence InterClick Delay", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Min", "Minimum InterClick Delay", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Max", "Maximum InterClick Delay", 100, 0, 10000, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard InterClick Delay", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 10000, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 10000, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2, 0, 10000, "ms")]
    public class ControlledInterClickDelay
        : ControlledDoubleProperty, IInterClickDelay
    {
        double IInterClickDelay.GetDelay(bool target)
        {
            // The value for the target or standard interval is scaled by 0.001 to give seconds.
            // For example, a stored 10 becomes 0.01.
            return 0.001 * GetValue(target);
        }
    }
}
