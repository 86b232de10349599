namespace Stimuli.FM
{
    /// <summary>
    /// For when the the user specifies a 2AFC modulation behavior of <see cref="FMBehavior.Modulated"/>.
    /// Controls the phase of the modulator for the other ear.
    /// </summary>
    public enum FMBothEarsModulation
    {
        Diotic,   // Both ears contain the same FM modulator.
        Inverted, // Each ear has a 180 degree phase shift between the FM modulators.
        /// <summary>
        /// MAX counts the two modes before it, so it must remain the final member.
        /// </summary>
        MAX
    }
}
