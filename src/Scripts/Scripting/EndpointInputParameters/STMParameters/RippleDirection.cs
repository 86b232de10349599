/*
 * Ripple directions Up and Down; MAX, valued 2, gives their count.
 */
namespace Stimuli.STM
{
    public enum RippleDirection
    {
        Up,
        Down,
        MAX
    }
}
