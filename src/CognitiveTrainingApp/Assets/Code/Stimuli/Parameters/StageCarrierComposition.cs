/*
 * Property group describing a stage's carrier. It gives the carrier scheme and, for target or
 * non-target, a stream, a single tone or several tones. It also gives one waveform, which takes no
 * target flag.
 */
using LightJson;
using RALNOFEN.Scripting;
using RALNOFEN.Scripting.Information;
using RALNOFEN.Scripting.Types;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyGroupTitle("Carrier Composition", "")]
    public interface ICarrierComposition : IPropertyGroup
    {
        CarrierScheme CarrierScheme { get; }
        IBGCStream GetCarrierStream(bool target);
        ComplexCarrierTone GetCarrierTone(bool target);
        System.Collections.Generic.IEnumerable<ComplexCarrierTone> GetCarrierTones(bool target);
        Stimuli.Synthesized.IWaveform GetWaveform();
    }
}
