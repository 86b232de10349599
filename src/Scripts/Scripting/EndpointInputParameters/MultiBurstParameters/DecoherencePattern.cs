/*
 * Decoherence patterns; MAX, valued 2, counts Rectangular and Diminishing.
 */
namespace Stimuli.MultiBurst
{
    public enum DecoherencePattern
    {
        Rectangular,
        Diminishing,
        MAX
    }
}
