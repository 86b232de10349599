/*
 * Lists the two ways to respond to clipping: throw an error or ignore it.
 */
namespace Stimuli
{
    public enum ClippingResponse
    {
        ThrowError,

        Ignore
    }
}
