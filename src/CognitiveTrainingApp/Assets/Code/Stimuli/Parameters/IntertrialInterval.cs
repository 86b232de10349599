/*
 * Property group returning the pause between trials as a single duration.
 */
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyGroupTitle("Intertrial Interval", "")]
    public interface IIntertrialInterval : IPropertyGroup
    {
        double GetDuration();
    }
}
