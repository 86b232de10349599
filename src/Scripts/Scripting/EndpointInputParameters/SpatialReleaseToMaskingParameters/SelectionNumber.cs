/*
 * _1 has the underlying value 0, so each value sits one below its name, and MAX is 8.
 */
namespace Stimuli.SpatialRelease
{
    public enum SelectionNumber
    {
        _1,
        _2,
        _3,
        _4,
        _5,
        _6,
        _7,
        _8,
        MAX
    }
}
