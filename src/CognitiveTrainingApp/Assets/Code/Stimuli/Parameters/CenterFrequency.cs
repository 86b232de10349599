/*
 * Property group returning a center frequency chosen separately for target and non-target.
 */
using RALNOFEN.Parameters;
using LightJson;

namespace Stimuli
{
    [PropertyGroupTitle("Center Frequency", "")]
    public interface ICenterFrequency : IPropertyGroup
    {
        double GetCenterFrequency(bool target);
    }
}
