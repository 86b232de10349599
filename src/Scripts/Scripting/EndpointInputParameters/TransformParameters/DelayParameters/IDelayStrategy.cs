/*
 * Returns a delayed version of an input stream; implementations differ in how the delay is
 * applied.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Delay
{
    [PropertyGroupTitle("Delay Strategy"), PropertyGroupInfo("Different methods of applying a stimulus delay.")]
    public interface IDelayStrategy : IPropertyGroup
    {
        IBGCStream ApplyDelay(IBGCStream stream);
    }
}
