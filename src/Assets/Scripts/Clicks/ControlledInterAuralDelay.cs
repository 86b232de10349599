/*
 * Exposes an adaptively controlled interaural time difference, entered in milliseconds, through
 * IInterAuralDelay. The stored value is converted to seconds for the click renderers.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Clicks
{
    [DoubleFieldDisplay("BaseValue", "Base ITD", 20, 0, 10000, "ms")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence ITD", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Min", "Minimum ITD", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Max", "Maximum ITD", 100, 0, 10000, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard ITD", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 10000, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 10000, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2, 0, 10000, "ms")]
    public class ControlledInterAuralDelay
        : ControlledDoubleProperty, IInterAuralDelay
    {
        double IInterAuralDelay.GetDelay(bool target)
        {
            // GetValue picks the value for the target or standard interval, and 0.001 turns
            // milliseconds into seconds. For example, 20 becomes 0.02.
            return 0.001 * GetValue(target);
        }
    }
}
