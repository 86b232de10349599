/*
 * FM presentation behaviors; MAX is last, so its value 4 equals their count.
 */
namespace Stimuli.FM
{
    public enum FMBehavior
    {
        Silence,
        Reference,
        Modulated,
        InverseModulated,
        MAX
    }
}
