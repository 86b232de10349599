/*
 * Returns the stored Value as the softer-ear level in dB and ignores the target level passed in.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    [DoubleFieldDisplay("Value", "Softer Tone Level", 50, -100, 200, "dB")]
    public class FixedSofterEarLevel : SimpleValueStore<double>, ISofterEarLevel
    {
        double ISofterEarLevel.GetLevel(double targetLevel)
        {
            return Value;
        }
    }
}
