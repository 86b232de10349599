/*
 * Eight talkers, _0 to _7, whose underlying values match their names; MAX is 8.
 */
namespace Stimuli.SpatialRelease
{
    public enum Talker
    {
        _0,
        _1,
        _2,
        _3,
        _4,
        _5,
        _6,
        _7,
        MAX
    }
}
