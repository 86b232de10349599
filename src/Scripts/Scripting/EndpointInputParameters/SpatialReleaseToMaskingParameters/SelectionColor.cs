/*
 * Four selection colors; MAX, valued 4, equals their count.
 */
namespace Stimuli.SpatialRelease
{
    public enum SelectionColor
    {
        Blue,
        Red,
        White,
        Green,
        MAX
    }
}
