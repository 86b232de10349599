/*
 * Supplies a single duty cycle value as a configurable property group.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    [PropertyGroupTitle("Duty Cycle")]
    public interface IDutyCycle : IPropertyGroup
    {
        double GetDutyCycle();
    }
}
