using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    /// <summary>
    /// Specifies the time period from each chord beginning.
    /// </summary>
    [PropertyGroupTitle("InterChord Interval"), PropertyGroupInfo("The duration between each successive burst (This can be negative to overlap the ramps, but use cautiously).")]
    public interface IInterChordInterval : IPropertyGroup
    {
        /*
         * --- SPECIAL NOTE ---
         * A negative interchord interval can be used to overlay successive chords.
         * Because the chord boundary has the potential to change in any given interval, negative ICI is handled with special
         * care in MultiBurstSynth.cs, so that the chords do not "interfere" with each other at any temporal index.
         * Therefore, some additional care should be taken when using this parameter and not attempting to mitigate
         * the effects with the <see cref="ITargetProtectiveDecoherence"/> PropertyGroup.
         */
        double GetInterChordInterval();
        /// <summary>
        /// The interval above may be negative so that chords overlap. Code that combines it with
        /// this limit or with chord durations must allow spans shorter than a chord.
        /// </summary>
        double GetInterChordIntervalLimit();
    }
}
