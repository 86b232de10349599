// A fixed lowest component frequency of the ChiSTM stimulus.
using RALNOFEN.Parameters;

namespace Stimuli.STM
{
    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Lowest Frequency", 250, 1, 100000, "Hz")]
    [DoubleFieldDisplay("StandardValue", "Standard Lowest Frequency", 250, 1, 100000, "Hz")]
    public class FixedLowestFrequency : SimpleDoubleValueStore, ILowestFrequency
    {
        double ILowestFrequency.GetLowestFrequency(bool target) => GetValue(target);
    }
}
