namespace Stimuli.FM
{
    /// <summary>
    /// For when the the user specifies a 2AFC modulation behavior of <see cref="FMBehavior.Modulated"/>.
    /// Controls the presentation of tones at this ear, when the the other ear is modulated.
    /// </summary>
    public enum FMOtherEar
    {
        Reference,
        Silence,
        /// <summary>
        /// MAX counts the options before it and is not a valid choice.
        /// </summary>
        MAX
    }
}
