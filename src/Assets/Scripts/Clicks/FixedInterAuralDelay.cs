using RALNOFEN.Parameters;

namespace Stimuli.Clicks
{
    [DoubleFieldDisplay("Value", "ITD", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard ITD", 0, 0, 10000, "ms")]
    public class FixedInterAuralDelay
        : SimpleDoubleValueStore, IInterAuralDelay
    {
        /// <summary>
        /// Value is entered in ms, and 0.001 converts it to seconds.
        /// </summary>
        double IInterAuralDelay.GetDelay(bool target)
        {
            return 0.001 * GetValue(target);
        }
    }
}
