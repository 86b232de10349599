using RALNOFEN.Parameters;

namespace Stimuli.Clicks
{
    [DoubleFieldDisplay("Value", "InterClick Delay", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard InterClick Delay", 0, 0, 10000, "ms")]
    public class FixedInterClickDelay
        : SimpleDoubleValueStore, IInterClickDelay
    {
        /// <summary>
        /// Value is entered in ms, and 0.001 converts it to seconds here.
        /// </summary>
        double IInterClickDelay.GetDelay(bool target)
        {
            return 0.001 * GetValue(target);
        }
    }
}
