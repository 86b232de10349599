/*
 * Property group giving the carrier scheme and, for target or non-target, either one carrier tone
 * or a sequence of them.
 */
using LightJson;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyGroupTitle("Carrier Distribution", "")]
    public interface ICarrierDistribution : IPropertyGroup
    {
        CarrierScheme CarrierScheme { get; }
        ComplexCarrierTone GetCarrierTone(bool target);
        System.Collections.Generic.IEnumerable<ComplexCarrierTone> GetCarrierTones(bool target);
    }
}
