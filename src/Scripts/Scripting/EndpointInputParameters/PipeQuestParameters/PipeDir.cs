/*
 * Four pipe side directions, ordered Left, Right, Top, Bottom, with no count sentinel.
 */
namespace Stimuli.Pipes
{
    public enum PipeDir
    {
        Left,
        Right,
        Top,
        Bottom
    }
}
