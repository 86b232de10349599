/*
 * Mirrors PipeDir's four directions as a separate type, so converting between them needs explicit
 * casts.
 */
namespace Stimuli.Pipes
{
    public enum SpaceRacePipeDir
    {
        Left,
        Right,
        Top,
        Bottom
    }
}
