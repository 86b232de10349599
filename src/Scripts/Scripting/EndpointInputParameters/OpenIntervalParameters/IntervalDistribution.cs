/*
 * Interval distributions; MAX, valued 2, equals the number of real choices.
 */
namespace Stimuli.OpenInterval
{
    public enum IntervalDistribution
    {
        Linear,
        Exponential,
        MAX
    }
}
