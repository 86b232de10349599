namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// The possible callsign choices for the SpatialRelease tasks.
    /// </summary>
    public enum Callsign
    {
        /// <summary>
        /// Values run from zero in the declared order, so reordering changes the number behind each
        /// callsign.
        /// </summary>
        Charlie,
        Ringo,
        Laker,
        Hopper,
        Arrow,
        Tiger,
        Eagle,
        Baron,
        MAX //The total number of enum choices.  Useful for comboboxes.
    }
}
