using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    /// <summary>
    /// Defines the number of chords in an interval.
    /// </summary>
    [PropertyGroupTitle("Chord Count"), PropertyGroupInfo("The number of bursts in each interval.")]
    public interface IChordCount : IPropertyGroup
    {
        /// <summary>
        /// The count can differ between target and other intervals, which is why it takes the flag.
        /// </summary>
        int GetChordCount(bool target);
    }
}
