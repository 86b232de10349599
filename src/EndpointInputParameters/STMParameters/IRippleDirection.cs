/*
 * Supplies a RippleDirection value, chosen per call by the target flag.
 */
using RALNOFEN.Parameters;

namespace Stimuli.STM
{
    [PropertyGroupTitle("Ripple Direction")]
    public interface IRippleDirection : IPropertyGroup
    {
        RippleDirection GetRippleDirection(bool target);
    }
}
