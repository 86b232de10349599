// How the ChiSTM stimulus spreads its components above the lowest frequency.
using System.Collections.Generic;
using RALNOFEN.Audio.Synthesis;
using RALNOFEN.Parameters;

namespace Stimuli.STM
{
    //Components step up from the lowest frequency by the spacing (in Hz when linear, in octaves when logarithmic)
    //over the bandwidth in octaves
    [PropertyChoiceTitle("Fixed")]
    [EnumDropdownDisplay("ComponentSpacing", "Component Spacing", 1, "GetSpacingChoices")]
    [DoubleFieldDisplay("FrequencySpacing", "Frequency Spacing (Hz if linear, octaves if logarithmic)", 0.05, 0, 100000, "")]
    [DoubleFieldDisplay("Bandwidth", "Bandwidth", 5, 0, 12, "oct")]
    public class FixedComponentDistribution : StimulusPropertyGroup, IComponentDistribution
    {
        [DisplayInputField("ComponentSpacing")]
        public ChiSTMAudioClip.ComponentSpacing ComponentSpacing { get; set; }

        [DisplayInputField("FrequencySpacing")]
        public double FrequencySpacing { get; set; }

        [DisplayInputField("Bandwidth")]
        public double Bandwidth { get; set; }

        ChiSTMAudioClip.ComponentSpacing IComponentDistribution.GetComponentSpacing() => ComponentSpacing;
        double IComponentDistribution.GetFrequencySpacing() => FrequencySpacing;
        double IComponentDistribution.GetBandwidth() => Bandwidth;

        public static List<ValueNamePair> GetSpacingChoices()
        {
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)ChiSTMAudioClip.ComponentSpacing.Linear, "Linear"),
                new ValueNamePair((int)ChiSTMAudioClip.ComponentSpacing.Logarithmic, "Logarithmic")
            };
        }
    }
}
