/*
 * Glide directions; MAX is last, so its value 2 equals their count.
 */
namespace Stimuli.Glide
{
    public enum GlideDirection
    {
        Up,
        Down,
        MAX
    }
}
