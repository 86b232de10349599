/*
 * Converts the stored millisecond Value to seconds, so the default 500 ms gives 0.5.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    [DoubleFieldDisplay("Value", "Duration", 500, 0, 10000, "ms")]
    public class FixedPaddingDuration : SimpleValueStore<double>, IPaddingDuration
    {
        double IPaddingDuration.GetDuration()
        {
            return 0.001 * Value;
        }
    }
}
