/*
 * Returns an array of FMBehavior values describing how modulation is presented.
 */
using RALNOFEN.Parameters;

namespace Stimuli.FM
{
    [PropertyGroupTitle("Modulation Presentation")]
    public interface IModulationPresentation : IPropertyGroup
    {
        FMBehavior[] GetBehavior();
    }
}
