/*
 * Supplies the integer sample offset whose magnitude sets the size of the delay.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Delay
{
    [PropertyGroupTitle("Sample Shift"), PropertyGroupInfo("The magnitude of the sample shift used to create the Delay.")]
    public interface ISampleShift : IPropertyGroup
    {
        int GetSampleOffset();
    }
}
