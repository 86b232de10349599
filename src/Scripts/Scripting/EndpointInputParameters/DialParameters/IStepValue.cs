/*
 * Supplies the initial step value as an integer property group.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Dial
{
    [PropertyGroupTitle("Initial Step Value")]
    public interface IStepValue : IPropertyGroup
    {
        int GetStepValue();
    }
}
