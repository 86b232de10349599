namespace Stimuli.Pipes
{
    public enum SpaceRacePipeState
    {
        /// <summary>
        /// Unrevealed is zero, so a default-initialised state reads as unrevealed.
        /// </summary>
        Unrevealed,  // Pipe not revealed before
        Rotated90,   // Rotated, 90 deg, CW
        Rotated180,  // Rotated, 180
        Rotated270,  // Rotated, 270
        Correct      // No rotated
    }
}
