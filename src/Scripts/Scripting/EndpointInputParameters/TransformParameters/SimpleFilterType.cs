/*
 * Four basic filter shapes; MAX, valued 4, counts them.
 */
namespace Stimuli.Transforms
{
    public enum SimpleFilterType
    {
        Bandpass,
        Highpass,
        Lowpass,
        Notch,
        MAX
    }
}
