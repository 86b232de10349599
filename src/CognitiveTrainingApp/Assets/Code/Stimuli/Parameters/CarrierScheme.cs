/*
 * Carrier kinds are a single tone, a tone collection or a stream; MAX equals 3.
 */
namespace Stimuli
{
    public enum CarrierScheme
    {
        Tone,
        ToneCollection,
        Stream,

        MAX
    }
}
