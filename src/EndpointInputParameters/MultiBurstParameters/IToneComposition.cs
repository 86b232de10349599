using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    /// <summary>
    /// Describes the "bank" of tones from which the targets will be selected.
    /// </summary>
    [PropertyGroupTitle("Tone Composition")]
    public interface IToneComposition : IPropertyGroup
    {
        int GetDiscreteToneCount();
        double GetFrequencyLowerBound();
        double GetFrequencyUpperBound();
        ComplexCarrierTone GetTone(int index);
        /// <summary>
        /// Maps a frequency to the nearest tone in the bank, so the result can be passed to
        /// GetTone.
        /// </summary>
        int GetClosestToneIndex(double frequency);
    }
}
