namespace Spatialization
{
    /// <summary>
    /// The positions for spatial audio to assume for this task.
    /// </summary>
    public enum AudioPosition
    {
        /// <summary>
        /// Forward is value 0, so an unset value defaults to Forward.
        /// </summary>
        Forward,
        Negative,
        Positive,
    }
}
