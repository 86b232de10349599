namespace Stimuli.MultiBurst
{
    /// <summary>
    /// We try to minimize data duplication in the MultiBurst task.  However, it is unavoidable between intervals
    /// when using <see cref="IMaskerProperties"/>.
    /// </summary>
    public enum IntervalMirroring
    {   
        /// <summary>
        /// None leaves tones as they are; the other two members choose which interval type is
        /// varied against the other.
        /// </summary>
        None,
        TargetExclusion, // Varies the Target tones during Target intervals to be minimally unique from the Masker tones in Masker intervals.
        MaskerSelection, // Varies the Masker tones during Masker intervals to be minimally unique from the Target tones in Target intervals.
        MAX
    }
}
