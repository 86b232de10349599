/*
 * Supplies how many tones a chord holds, chosen by the target flag.
 */
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    [PropertyGroupTitle("Chord Tone Count")]
    public interface IChordToneCount : IPropertyGroup
    {
        int GetChordToneCount(bool target);
    }
}
