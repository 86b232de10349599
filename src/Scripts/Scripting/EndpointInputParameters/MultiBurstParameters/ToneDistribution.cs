/*
 * Tone distributions; MAX, valued 2, equals the count of real choices.
 */
namespace Stimuli.MultiBurst
{
    public enum ToneDistribution
    {
        Linear,
        Exponential,
        MAX
    }
}
