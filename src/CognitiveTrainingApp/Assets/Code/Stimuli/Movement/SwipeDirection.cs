/*
 * Swipe axes, vertical or horizontal; MAX equals 2.
 */
namespace Stimuli
{
    public enum SwipeOrientation
    {
        UpDown,

        LeftRight,

        MAX,
    }
}
