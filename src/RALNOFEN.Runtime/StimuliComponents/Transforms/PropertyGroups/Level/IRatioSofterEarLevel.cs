/*
 * Derives the softer-ear level by adding the stored dB offset to the target level. With the
 * default of -10 and a 60 dB target, GetLevel returns 50 dB.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    [PropertyChoiceTitle("Fixed Ratio")]
    [DoubleFieldDisplay("Value", "Softer/Louder Target Level Ratio", -10, -100, 200, "dB")]
    public class RatioSofterEarLevel : SimpleValueStore<double>, ISofterEarLevel
    {
        double ISofterEarLevel.GetLevel(double targetLevel)
        {
            return targetLevel + Value;
        }
    }
}
