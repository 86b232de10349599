/*
 * Supplies the duration of each burst by target flag, plus a separate limit that takes no flag.
 */
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    [PropertyGroupTitle("Chord Duration"), PropertyGroupInfo("The duration of each burst.")]
    public interface IChordDuration : IPropertyGroup
    {
        double GetChordDuration(bool target);
        double GetChordDurationLimit();
    }
}
